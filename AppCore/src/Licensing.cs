#pragma warning disable 1591

namespace AppCore
{
    #line hidden
    using System.Dynamic;
    using AppCore;
    using AppCore.Configuration;
    using AppCore.Extensions;
    using AppCore.Services;
    using AppCore.ViewModels.Base;
    using AppCore.ViewModels;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorTemplatePreprocessor", "2.6.0.0")]
    public class Licensing : LicensingBase
    {
        public override void Execute()
        {
WriteLiteral("\n");

        }
    }
}
#pragma warning restore 1591

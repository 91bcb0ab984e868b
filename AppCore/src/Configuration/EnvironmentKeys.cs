/*
 * Holds one API key string, set only through the constructor.
 */
namespace AppCore.Configuration
{
	public class EnvironmentKeys
	    {
		    public string OloApiKey { get; private set; }

		    public EnvironmentKeys(string oloApiKey)
		    {
			    OloApiKey = oloApiKey;
		    }
	    }
    }

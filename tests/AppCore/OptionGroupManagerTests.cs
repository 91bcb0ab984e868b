/*
 * Tests OptionGroupManager by building option groups in memory, loading them with SetOptionGroups,
 * changing choices with ToggleOption and reading the results from GetSelectedOptions,
 * ValidateOptions and ValidRequiredGroupsCount. Each test makes its own manager, so no selection
 * state carries over between tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppCore.Services;
using MibeRex.Entities;
using Xunit;

namespace Tests.AppCore
{
    /// <summary>The choice and validation rules the product screens run through.</summary>
    [Collection("Mvx")]
    public class OptionGroupManagerTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so the container is started before
        /// every test. The "Mvx" collection keeps these tests from running in parallel with others
        /// in that collection.
        /// </summary>
        public OptionGroupManagerTests() => TestContainer.Start();

        /// <summary>
        /// The description is "Group " plus the id, which is why the expected messages read "Group
        /// 1" and "Group 2". A null minimum or maximum sets no count limit.
        /// </summary>
        private static OptionGroup Group(long id, bool mandatory, int? minSelects, int? maxSelects, params Option[] options)
            => new OptionGroup { Id = id, Description = "Group " + id, Mandatory = mandatory, MinSelects = minSelects, MaxSelects = maxSelects, Options = options };

        private static Option Choice(long id, bool isDefault = false) => new Option { Id = id, Name = "Option " + id, IsDefault = isDefault };

        [Fact]
        public async Task DefaultsArePreselectedAndASingleChoiceGroupKeepsOnlyTheLastChoice()
        {
            var manager = new OptionGroupManager();
            // Min and max are both 1, making this a single-choice group. Option 10 is marked
            // default, so it should be selected without any toggle.
            await manager.SetOptionGroups(new List<OptionGroup> { Group(1, true, 1, 1, Choice(10, isDefault: true), Choice(11)) }, null);
            Assert.Equal(new long[] { 10 }, manager.GetSelectedOptions().Options.Select(o => o.Id));

            // In a single-choice group, picking 11 is expected to replace 10 rather than add to
            // it.
            await manager.ToggleOption(manager.OptionGroups[0].Options.Single(o => o.Id == 11), null);

            Assert.Equal(new long[] { 11 }, manager.GetSelectedOptions().Options.Select(o => o.Id));
            Assert.False(manager.OptionGroups[0].Options.Single(o => o.Id == 10).IsSelected);
        }

        [Fact]
        public async Task ValidationReportsTheFirstUnmetRuleAndCountsTheValidRequiredGroups()
        {
            var manager = new OptionGroupManager();
            await manager.SetOptionGroups(new List<OptionGroup>
            {
                Group(1, true, null, null, Choice(10), Choice(11)),
                Group(2, false, 2, 3, Choice(20), Choice(21), Choice(22))
            }, null);

            // Group 1 is mandatory and has nothing selected, so its message is the one reported.
            var result = manager.ValidateOptions();
            Assert.False(result.IsValid);
            Assert.Equal("Please make a selection for Group 1.", result.ErrorPayload.Message);
            Assert.Equal(0, manager.ValidRequiredGroupsCount);

            await manager.ToggleOption(manager.OptionGroups[0].Options[0], null);
            await manager.ToggleOption(manager.OptionGroups[1].Options[0], null);
            result = manager.ValidateOptions();
            // Group 1 is now satisfied, but group 2 has only one choice against a minimum of 2, so
            // group 2's range message is reported.
            Assert.Equal("Select between 2 and 3 for Group 2.", result.ErrorPayload.Message);
            Assert.Equal(1, manager.ValidRequiredGroupsCount);

            await manager.ToggleOption(manager.OptionGroups[1].Options[1], null);
            Assert.True(manager.ValidateOptions().IsValid);
            // Group 2 is not marked mandatory, yet the count reaches 2 once it holds two choices,
            // so a minimum selection count alone makes a group count as required.
            Assert.Equal(2, manager.ValidRequiredGroupsCount);
        }
    }
}

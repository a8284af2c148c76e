// Issue 8: the rules under the windows that run without WPF: the clip password rule
// (ClipCopyWindow.startClipCopy), the channel tree's check and limit rules and the range
// widgets' clamping (ClipCopyWindow's save-as-video options).
using System.Collections.Generic;
using solnevo;
using Xunit;

namespace tests
{
	public class UiLogicTests
	{
		// Job 17: the password of a new clip goes through the rule before the copy starts,
		// with min 1 as ClipCopyWindow passes it; the first rule broken is the message shown.
		[Theory]
		[InlineData("Priv@cy2024", true, 0, 317)]
		[InlineData("Ab1!", false, 1, 133)]             // too short: 8 to 16
		[InlineData("Ab1!efgh2jklmnopq", false, 1, 133)] // 17: too long
		[InlineData("Abcdefgh12", false, 2, 136)]       // no special character
		[InlineData("Paaa$w0rd", false, 3, 134)]        // a character three times
		[InlineData("Pa$w7891x", false, 4, 135)]        // 789
		[InlineData("XyZ$w0rd5", false, 5, 137)]        // xyz across cases
		[InlineData("P4ss#@!w", false, 6, 138)]         // #@! falls along the digit row
		public void PasswordRuleReportsTheFirstBrokenRule(string password, bool ok, int code, int messageId)
		{
			var result = PasswordValidator.check(password, 1);

			Assert.Equal(ok, result.Item1);
			Assert.Equal(code, result.Item2);
			if (!ok)
			{
				Assert.Equal(messageId, PasswordValidator.messageCode(result.Item2, 1));
			}
		}

		[Fact]
		public void PasswordRuleOnlyCountsRunsThatKeepOneDirection()
		{
			// 1-2-1, a-b-a and !-@-! step back and forth, which the rule allows
			Assert.True(PasswordValidator.check("x121yaba!@!Z", 1).Item1);
			Assert.Equal(PasswordValidator.COMPOUNDING, PasswordValidator.check("x1!yab@Z", 2).Item2);
		}

		// The camera tree as ClipCopyWindow.initializeChannelTreeView builds it: a hidden root,
		// the all-channels category, one node per channel, all checked at first.
		private static ChannelItemViewModel tree(params int[] channels)
		{
			var category = new ChannelItemDataObject(-1, "All channels");
			foreach (int ch in channels)
			{
				category.SubChannels.Add(new ChannelItemDataObject(ch, $"Channel {ch + 1}"));
			}
			var root = new ChannelItemDataObject(-1, "invalid");
			root.SubChannels.Add(category);
			return (ChannelItemViewModel)new ChannelItemViewModel(root).Children[0];
		}

		[Fact]
		public void CheckingFollowsTheTreeBothWays()
		{
			var category = tree(0, 1, 2);
			Assert.True(category.IsChecked);

			category.Children[1].IsChecked = false;
			Assert.False(category.IsChecked);
			Assert.Equal(2, category.CheckedChildrenCount);

			category.IsChecked = true;
			Assert.Equal(3, category.CheckedChildrenCount);
			category.IsChecked = false;
			Assert.Equal(0, category.CheckedChildrenCount);
		}

		[Fact]
		public void ChannelLimitUnchecksFromTheEndAndRefusesTheCategory()
		{
			var category = tree(0, 1, 2, 3);
			category.LimitCheckedChildrenCount = 2;
			category.UseLimitCheckedChildrenCount = true;

			Assert.Equal(new[] { true, true, false, false }, checks(category));
			Assert.False(category.Children[3].IsEnabled);
			Assert.False(category.IsCheckable);
			category.IsChecked = true;                      // refused while the cap is on
			Assert.Equal(2, category.CheckedChildrenCount);

			category.UseLimitCheckedChildrenCount = false;
			Assert.True(category.Children[3].IsEnabled);
			category.IsChecked = true;
			Assert.Equal(4, category.CheckedChildrenCount);
		}

		private static bool[] checks(TreeViewItemViewModel node)
		{
			var list = new List<bool>();
			foreach (var child in node.Children) list.Add(child.IsChecked);
			return list.ToArray();
		}

		// Job 18: a codec change builds a new file-size widget starting at 2000, clamped to the
		// codec's range; typed values are clamped as well.
		[Fact]
		public void RangeWidgetKeepsTheValueInItsRange()
		{
			var size = new RangeWidgetViewModel(new RangeDataObject(10, 1000, 2000));
			Assert.Equal(1000, size.Current);

			size.Current = 5;
			Assert.Equal(10, size.Current);
			size.Current = 640;
			Assert.Equal(640, size.Current);
		}
	}
}

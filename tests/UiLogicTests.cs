// The rules under the windows that run without WPF: the new clip's password rule
// (ClipCopyWindow.startClipCopy), the camera tree's check and limit rules and the range widgets'
// clamping (ClipCopyWindow's copy and save-as-video options).
using System.Linq;
using solnevo;
using Xunit;

namespace tests
{
	public class UiLogicTests
	{
		// Job 17: the password of a new clip goes through the rule before the copy starts,
		// with min 1 as ClipCopyWindow passes it; the first rule broken is the message shown.
		[Theory]
		[InlineData("x121yaba!@!Z", 0, -1)]      // back-and-forth runs are no sequence
		[InlineData("Ab1!", 1, 133)]             // 8 to 16
		[InlineData("Abcdefgh12", 2, 136)]       // no special character
		[InlineData("Paaa$w0rd", 3, 134)]        // a character three times
		[InlineData("Pa$w7891x", 4, 135)]        // 789
		[InlineData("XyZ$w0rd5", 5, 137)]        // xyz across cases
		[InlineData("P4ss#@!w", 6, 138)]         // #@! falls along the digit row
		public void PasswordRuleReportsTheFirstBrokenRule(string password, int code, int messageId)
		{
			var result = PasswordValidator.check(password, 1);

			Assert.Equal((code == 0, code), (result.Item1, result.Item2));
			if (code != 0)
				Assert.Equal(messageId, PasswordValidator.messageCode(result.Item2, 1));
		}

		[Fact]
		public void CameraTreeChecksBothWaysAndCapsTheCheckedCameras()
		{
			// as ClipCopyWindow.initializeChannelTreeView builds it: a hidden root, the
			// all-channels category, one node per channel, all checked at first
			var all = new ChannelItemDataObject(-1, "All channels");
			foreach (int ch in new[] { 0, 1, 2, 3 })
				all.SubChannels.Add(new ChannelItemDataObject(ch, $"Channel {ch + 1}"));
			var root = new ChannelItemDataObject(-1, "invalid");
			root.SubChannels.Add(all);
			var category = (ChannelItemViewModel)new ChannelItemViewModel(root).Children[0];

			category.Children[1].IsChecked = false;
			Assert.False(category.IsChecked);
			category.IsChecked = true;
			Assert.Equal(4, category.CheckedChildrenCount);

			category.LimitCheckedChildrenCount = 2;
			category.UseLimitCheckedChildrenCount = true;
			Assert.Equal(new[] { true, true, false, false }, category.Children.Select(c => c.IsChecked));
			Assert.False(category.Children[3].IsEnabled);
			category.IsChecked = true;                      // refused while the cap is on
			Assert.Equal(2, category.CheckedChildrenCount);

			category.UseLimitCheckedChildrenCount = false;
			Assert.True(category.Children[3].IsEnabled);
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
		}
	}
}

/*
 * Checks the limits BrowserForm puts on the comment settings through its static clamps and
 * animation timing, and compares the command and status scripts that part 2's form builds with
 * part 3's, reached by reflection because the builders are not public; both forms are made on
 * FormHost's UI thread.
 */
using System.Linq;
using System.Reflection;
using Xunit;
using Part2Form = VerticalTreeBrowser2.BrowserForm;
using Part3Form = VerticalTreeBrowser3.BrowserForm;

namespace VerticalTreeBrowser.Tests
{
    /// <summary>The rules the comment settings rest on, and part 2's copy of the script builders.</summary>
    [Collection("BrowserForm")]
    public class ScriptRulesTests
    {
        [Fact]
        public void CommentSettingsAreHeldToTheRangesTheScriptApplies()
        {
            // Each clamp gets a value just past each end: 0 and 41 become 1 and 40, and so on.
            Assert.Equal(new[] { 1, 40 }, new[] { Part3Form.ClampYouTubeCommentMaxPerSecond(0), Part3Form.ClampYouTubeCommentMaxPerSecond(41) });
            Assert.Equal(new[] { 6, 80 }, new[] { Part3Form.ClampYouTubeCommentFontSize(5), Part3Form.ClampYouTubeCommentFontSize(81) });
            Assert.Equal(new[] { 0, 100 }, new[] { Part3Form.ClampYouTubeCommentAreaPercent(-1), Part3Form.ClampYouTubeCommentAreaPercent(101) });
            // Speed 100 gives 8 s and 200 gives 4 s, while 10 and 1000 stop at 20 and 3 s.
            Assert.Equal(new[] { 8.0, 4.0, 20.0, 3.0 }, new[] { 100, 200, 10, 1000 }.Select(Part3Form.GetYouTubeCommentAnimationSeconds));
        }

        [Fact]
        public void PartTwoBuildsTheSameScriptsThroughPartThreesMembers()
        {
            var scripts = FormHost.OnUiThread(() =>
            {
                using (var part3 = new Part3Form("about:blank"))
                using (var part2 = new Part2Form())
                {
                    return new[]
                    {
                        Build(part3, "BuildYouTubeCommandScript", "return togglePlay();"), Build(part2, "BuildYouTubeCommandScript", "return togglePlay();"),
                        Build(part3, "BuildYouTubeStatusScript"), Build(part2, "BuildYouTubeStatusScript")
                    };
                }
            });
            Assert.Equal(scripts[0], scripts[1]);
            Assert.Equal(scripts[2], scripts[3]);
        }

        private static string Build(object form, string builder, params object[] arguments)
        {
            // Finds the builder whether it is an instance or a static method.
            return (string)form.GetType().GetMethod(builder, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).Invoke(form, arguments);
        }
    }
}

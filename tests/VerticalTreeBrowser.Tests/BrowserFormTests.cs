/*
 * Drives the program's BrowserForm through FormHost, one form per Drive: each test waits for the
 * page or the status timer to reach the panel, acts through the form's controls, then polls the
 * page or the form's labels until they match. Script results are compared as JSON text. Events
 * that WinForms raises only for a user, such as a key press, a scroll or a committed selection,
 * are raised through UserDoes calling the protected handler. Every wait gives up after Until's 100
 * polls of 200 ms.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;
using static VerticalTreeBrowser.Tests.FormHost;

namespace VerticalTreeBrowser.Tests
{
    /// <summary>The jobs of ../shared/JOBS.md, each through the program's BrowserForm on the stand-in pages.</summary>
    [Collection("BrowserForm")]
    public class BrowserFormTests
    {
        [Fact]
        public void AnAddressTypedAndEnteredOpensThePage()
        {
            var page = LocalPage("Typed page", "<p>typed</p>");
            Drive("about:blank", async form =>
            {
                // The address is typed only once the web view exists, so the Enter has a
                // CoreWebView2 to navigate with.
                await Until(() => form.webView.CoreWebView2 != null, "the web view");
                form.addressBox.Text = page;
                // Setting Text raises no key event, so Enter goes through the protected OnKeyDown
                // as a key press would.
                UserDoes(form.addressBox, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                await PageIs(form, "document.title", "\"Typed page\"");
            });
        }

        [Fact]
        public void TheStatusLeavesTheAddressBoxAloneWhileTheUserTypes()
        {
            Drive(WatchPage, async form =>
            {
                await WatchPageShown(form);
                // With the focus in the box, the half-typed text must survive the status updates.
                form.addressBox.Focus();
                form.addressBox.Text = "file:///half-typed";
                await PageIs(form, "document.title", "\"Stand-in video - YouTube\"");
                // The extra 2.5 s lets further status updates arrive; had any written the loaded
                // address into the focused box, the check below would fail.
                await System.Threading.Tasks.Task.Delay(2500);
                Assert.Equal("file:///half-typed", form.addressBox.Text);
            });
        }

        [Fact]
        public void TheStatusTimerShowsEveryFieldInThePanel()
        {
            Drive(WatchPage, async form =>
            {
                await WatchPageShown(form);
                // The quality list fills in later than the title, so it gets its own wait before
                // all fields are read at once.
                await Until(() => form.qualityBox.Items.Count == 7, "the qualities");
                Assert.Equal(WatchPage, form.addressBox.Text);
                Assert.Equal("Stand-in video - YouTube", form.titleLabel.Text);
                // Only the seconds are left open, since the video may have advanced.
                Assert.Matches(new Regex(@"^0:\d\d / 5:00$"), form.timeLabel.Text);
                Assert.Equal("Pause", form.playButton.Text);
                Assert.Equal(100, form.volumeBar.Value);
                Assert.Equal("Mute", form.muteButton.Text);
                Assert.Equal("1", form.speedBox.SelectedItem);
                Assert.Equal("auto", form.qualityBox.SelectedItem);
                Assert.Equal("12,345回視聴", form.viewerLabel.Text);
                Assert.Equal("3 days ago", form.publishedLabel.Text);
                Assert.Equal("Stand-in Channel", form.channelLabel.Text);
                Assert.Equal("1.23K subscribers", form.subscriberLabel.Text);
                Assert.EndsWith("/stubs/youtube/avatar.png", form.channelIcon.ImageLocation);
            });
            // A bare video element with no player object: the panel should read volume 0.5 as 50
            // and rate 1.5 as "1.5" from the element itself, and show a video with no source as
            // 0:00 / 0:00.
            Drive(LocalPage("Video, no player", "<video></video><script>var v = document.querySelector('video'); v.volume = 0.5; v.playbackRate = 1.5;</script>"), async form =>
            {
                await Until(() => form.timeLabel.Text == "0:00 / 0:00", "the video in the panel");
                Assert.Equal(50, form.volumeBar.Value);
                Assert.Equal("1.5", form.speedBox.SelectedItem);
            });
        }

        [Fact]
        public void PlayPauseAndSeekByTheButtonsAndTheBar()
        {
            Drive(WatchPage, async form =>
            {
                await WatchPageShown(form);
                // The button toggles: this click should give state 2, paused in the YouTube
                // player's numbering, and the last one 1, playing.
                form.playButton.PerformClick();
                await PageIs(form, "player.getPlayerState()", "2");
                await Until(() => form.playButton.Text == "Play", "the play button");
                // On the 5:00 (300 s) video, 500 on the bar should seek to 150 s, a scale of 1000
                // steps; the buttons then step 10 s: 160, 150, 140.
                form.seekBar.Value = 500;
                UserDoes(form.seekBar, "OnScroll", EventArgs.Empty);
                await PageIs(form, "player.getCurrentTime()", "150");
                form.forwardButton.PerformClick();
                await PageIs(form, "player.getCurrentTime()", "160");
                form.backButton.PerformClick();
                form.backButton.PerformClick();
                await PageIs(form, "player.getCurrentTime()", "140");
                // At 140 s the bar should read 140 / 300 × 1000 = 466.7, shown as 466.
                await Until(() => form.timeLabel.Text == "2:20 / 5:00" && form.seekBar.Value == 466, "the time and the seek bar");
                form.playButton.PerformClick();
                await PageIs(form, "player.getPlayerState()", "1");
            });
        }

        [Fact]
        public void VolumeBarAndMuteButton()
        {
            Drive(WatchPage, async form =>
            {
                await WatchPageShown(form);
                // Setting Value is not the user's scroll, so OnScroll is raised for the form to
                // send the volume.
                form.volumeBar.Value = 30;
                UserDoes(form.volumeBar, "OnScroll", EventArgs.Empty);
                await PageIs(form, "player.getVolume()", "30");
                form.muteButton.PerformClick();
                await PageIs(form, "player.isMuted()", "true");
                await Until(() => form.muteButton.Text == "Unmute", "the mute button");
            });
        }

        [Fact]
        public void SpeedBoxSetsThePlaybackRate()
        {
            Drive(WatchPage, async form =>
            {
                await WatchPageShown(form);
                form.speedBox.SelectedItem = "1.5";
                UserDoes(form.speedBox, "OnSelectionChangeCommitted", EventArgs.Empty);
                await PageIs(form, "player.getPlaybackRate()", "1.5");
            });
        }

        [Fact]
        public void CaptionsTheaterAndFullscreenButtons()
        {
            Drive(WatchPage, async form =>
            {
                await WatchPageShown(form);
                form.captionsButton.PerformClick();
                form.theaterButton.PerformClick();
                form.fullscreenButton.PerformClick();
                // s and player are names the watch page defines; the three toggles are read in one
                // evaluation, as a JSON array.
                await PageIs(form, "[s.captions, s.theater, document.fullscreenElement === player]", "[true,true,true]");
                form.fullscreenButton.PerformClick();
                await PageIs(form, "document.fullscreenElement", "null");
            });
        }

        [Fact]
        public void QualityChosenFromTheBoxTheStatusFilled()
        {
            Drive(WatchPage, async form =>
            {
                await WatchPageShown(form);
                // hd720 can be chosen only after the status has filled the box with the page's
                // qualities.
                await Until(() => form.qualityBox.Items.Contains("hd720"), "the qualities");
                form.qualityBox.SelectedItem = "hd720";
                UserDoes(form.qualityBox, "OnSelectionChangeCommitted", EventArgs.Empty);
                await PageIs(form, "player.getPlaybackQuality()", "\"hd720\"");
            });
        }

        [Fact]
        public void JapaneseSubtitlesTranslateTheFirstTrack()
        {
            Drive(WatchPage, async form =>
            {
                await WatchPageShown(form);
                // Captions should come on for the first track, English here, translated to
                // Japanese.
                form.japaneseButton.PerformClick();
                await PageIs(form, "[s.captions, s.track.languageCode, s.translationLanguage.languageCode]", "[true,\"en\",\"ja\"]");
            });
        }

        [Fact]
        public void APageWithNoPlayerShowsNoVideo()
        {
            Drive(LocalPage("No player here", "<p>text only</p>"), async form =>
            {
                // With no player the panel reads "no video", and a command sent anyway reports
                // "no-video".
                await Until(() => form.timeLabel.Text == "no video", "no video in the panel");
                form.playButton.PerformClick();
                await Until(() => form.resultLabel.Text == "no-video", "the command's result");
            });
        }

        /// <summary>
        /// Gives, as a JSON array, the text of each comment now in the overlay; the tests search
        /// that JSON text with Contains.
        /// </summary>
        private const string FlowingTexts = "Array.prototype.map.call(document.querySelectorAll('#__vttbCommentFlowOverlay .__vttbCommentFlowItem'), function(i){ return i.textContent; })";

        [Fact]
        public void TickedCommentsFlowOverThePlayerAndUntickedTheyHide()
        {
            Drive(WatchPage, async form =>
            {
                await WatchPageShown(form);
                form.commentsBox.Checked = true;
                await Until(() => form.resultLabel.Text == "comment-flow-on", "the overlay on");
                // Which comment flows first is not fixed, so any of the page's three will do; each
                // clause reads the overlay anew.
                await Until(async () => (await Page(form, FlowingTexts)).Contains("Watched it twice already.")
                    || (await Page(form, FlowingTexts)).Contains("The part at one minute is the best.")
                    || (await Page(form, FlowingTexts)).Contains("Thanks for the subtitles!"), "a comment over the player");
                await PageIs(form, "document.getElementById('__vttbCommentFlowOverlay').parentElement === player", "true");
                form.commentsBox.Checked = false;
                // Unticking hides the overlay rather than removing it, and the result label is
                // checked with no further wait.
                await PageIs(form, "getComputedStyle(document.getElementById('__vttbCommentFlowOverlay')).display", "\"none\"");
                Assert.Equal("comment-flow-off", form.resultLabel.Text);
            });
            // A watch page whose comments come only from the page's own fetch, which answers 3 s later for the video it was asked on.
            Drive(LocalPage("Fetched comments", "<script>ytInitialPlayerResponse = { videoDetails: { videoId: 'first' } };"
                + " ytcfg = { get: function(name) { return name === 'INNERTUBE_API_KEY' ? 'key' : {}; } }; ytInitialData = { continuationCommand: { token: 'next' } };"
                + " fetch = function() { var id = ytInitialPlayerResponse.videoDetails.videoId; return new Promise(function(resolve) { setTimeout(function() {"
                + " resolve({ ok: true, json: function() { return { commentRenderer: { authorText: '@x', contentText: 'On ' + id } }; } }); }, 3000); }); };</script>"), async form =>
            {
                // This page has no player, so the title label is the sign that the status has read
                // it.
                await Until(() => form.titleLabel.Text == "Fetched comments", "the page in the panel");
                form.commentsBox.Checked = true;
                await Until(() => form.resultLabel.Text == "comment-flow-on", "the overlay on");
                // The video changes while the first fetch is still 3 s from answering; only "On
                // second" may reach the pool, so the answer for the left video must be dropped.
                await Page(form, "ytInitialPlayerResponse.videoDetails.videoId = 'second'");
                await PageIs(form, "window.__vttbCommentFlow.normalPool.map(function(i){ return i.text; })", "[\"On second\"]");
            });
        }

        [Fact]
        public void TickedCommentsFlowTheLiveChat()
        {
            // With ?live=1 the watch page is expected to offer a live chat whose messages flow.
            Drive(WatchPage + "?live=1", async form =>
            {
                await WatchPageShown(form);
                form.commentsBox.Checked = true;
                await Until(async () => (await Page(form, FlowingTexts)).Contains("Hello from the chat"), "a chat message over the player");
            });
        }

        [Fact]
        public void CommentSettingsReachTheItemsThatFlowNext()
        {
            Drive(WatchPage + "?live=1", async form =>
            {
                await WatchPageShown(form);
                form.commentsBox.Checked = true;
                // Font 40 should give items of 40px, and speed 200 a 4 s animation, as
                // ScriptRulesTests expects for 200.
                form.commentFontBox.Value = 40;
                form.commentSpeedBox.Value = 200;
                form.commentColorBox.SelectedItem = VerticalTreeBrowser3.BrowserForm.YouTubeCommentColorMode.Random10;
                // A set SelectedItem does not raise SelectionChangeCommitted, so the commit is
                // raised by hand.
                UserDoes(form.commentColorBox, "OnSelectionChangeCommitted", EventArgs.Empty);
                await Until(() => form.resultLabel.Text == "comment-flow-settings", "the settings refreshed");
                // Only items that start after the change need carry the settings, so one item with
                // all three passes; a colour other than white stands for the ten.
                await Until(async () => (await Page(form, "Array.prototype.some.call(document.querySelectorAll('.__vttbCommentFlowItem'), function(i){"
                    + " return i.style.fontSize === '40px' && i.style.animationDuration === '4s' && i.style.color !== 'rgb(255, 255, 255)'; })")) == "true",
                    "an item in the new font size, speed and a colour of the ten");
            });
        }
    }
}

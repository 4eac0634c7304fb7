/*
 * Adds a media-control strip to the browser form. The strip drives the video in the embedded
 * WebView2 page by running script text, and it copies the page's player state back into the
 * controls. Buttons, track bars and combo boxes each send one command string through
 * RunPlayerCommand, which wraps it with BuildYouTubeCommandScript and runs it through
 * RunPageScriptAsync. The comment-overlay inputs first copy their values into the form's
 * youtubeComment fields and then ask the page to refresh. A one-second timer runs the status
 * script, decodes its JSON twice and passes the resulting dictionary to ShowPlayerStatus, while
 * the statusRunning flag keeps at most one status round trip in flight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace VerticalTreeBrowser3 {
    internal sealed partial class BrowserForm : Form {
        /// <summary>
        /// Ticks every 1000 ms to poll the page, and a tick is skipped while the previous tick's
        /// script is still being awaited.
        /// </summary>
        internal readonly Timer statusTimer = new Timer { Interval = 1000 };
        internal readonly Button playButton = new Button { Text = "Play" };
        internal readonly Button backButton = new Button { Text = "-10 s" };
        internal readonly Button forwardButton = new Button { Text = "+10 s" };
        /// <summary>
        /// Seek position on a 0–1000 scale: status updates map current/duration onto it, and a user
        /// drag sends the raw 0–1000 value to setSeek.
        /// </summary>
        internal readonly TrackBar seekBar = new TrackBar { Maximum = 1000, TickStyle = TickStyle.None, Width = 300 };
        internal readonly Label timeLabel = new Label { AutoSize = true };
        internal readonly Button muteButton = new Button { Text = "Mute" };
        /// <summary>
        /// Volume on a 0–100 scale, matching the rounded 0–100 volume the status script reports.
        /// </summary>
        internal readonly TrackBar volumeBar = new TrackBar { Maximum = 100, TickStyle = TickStyle.None, Width = 120 };
        /// <summary>
        /// Items are invariant-culture rate strings; their text is put unquoted into setSpeed and
        /// is matched against the formatted rate in status updates.
        /// </summary>
        internal readonly ComboBox speedBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 60 };
        /// <summary>
        /// Items come only from the status's qualities list, so the box stays empty until the first
        /// status is applied.
        /// </summary>
        internal readonly ComboBox qualityBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        internal readonly Button captionsButton = new Button { Text = "Captions" };
        internal readonly Button theaterButton = new Button { Text = "Theater" };
        internal readonly Button fullscreenButton = new Button { Text = "Fullscreen" };
        internal readonly Button japaneseButton = new Button { Text = "Japanese subtitles", AutoSize = true };
        internal readonly Label resultLabel = new Label { AutoSize = true };
        internal readonly CheckBox commentsBox = new CheckBox { Text = "Comments", AutoSize = true };
        /// <summary>
        /// NumericUpDown throws when Value is set outside Minimum..Maximum, so the comment fields
        /// copied in by CreatePlayerPanel must lie within these bounds, e.g. 1–40 for the maximum
        /// per second.
        /// </summary>
        internal readonly NumericUpDown commentMaxBox = new NumericUpDown { Minimum = 1, Maximum = 40, Width = 50 };
        internal readonly NumericUpDown commentFontBox = new NumericUpDown { Minimum = 6, Maximum = 80, Width = 50 };
        internal readonly ComboBox commentColorBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        internal readonly NumericUpDown commentSpeedBox = new NumericUpDown { Minimum = 40, Maximum = 260, Increment = 10, Width = 55 };
        /// <summary>
        /// Minimum is left at its default of 0, so the top and bottom percentages both span 0–100.
        /// </summary>
        internal readonly NumericUpDown commentTopBox = new NumericUpDown { Maximum = 100, Width = 50 };
        internal readonly NumericUpDown commentBottomBox = new NumericUpDown { Maximum = 100, Width = 50 };
        internal readonly PictureBox channelIcon = new PictureBox { Width = 24, Height = 24, SizeMode = PictureBoxSizeMode.Zoom };
        internal readonly Label channelLabel = new Label { AutoSize = true };
        internal readonly Label subscriberLabel = new Label { AutoSize = true };
        internal readonly Label titleLabel = new Label { AutoSize = true };
        internal readonly Label viewerLabel = new Label { AutoSize = true };
        internal readonly Label publishedLabel = new Label { AutoSize = true };
        /// <summary>
        /// True while a status script is awaited; StatusTimer_Tick sets it and clears it on the UI
        /// thread.
        /// </summary>
        private bool statusRunning;

        /// <summary>
        /// Builds the player panel under the page: each control runs one command of the command
        /// script, the comment settings set their fields and refresh the overlay, and the status
        /// timer shows what the status script reads.
        /// </summary>
        private Control CreatePlayerPanel() {
            speedBox.Items.AddRange(new object[] { "0.25", "0.5", "0.75", "1", "1.25", "1.5", "1.75", "2" });
            commentColorBox.Items.AddRange(new object[] { YouTubeCommentColorMode.White, YouTubeCommentColorMode.Random10 });
            // The initial values are copied before the ValueChanged handlers are attached further
            // down, so this setup fires no CommentSettings_Changed and sends no refresh command.
            commentMaxBox.Value = youtubeCommentMaxPerSecond;
            commentFontBox.Value = youtubeCommentFontSize;
            commentColorBox.SelectedItem = youtubeCommentColorMode;
            commentSpeedBox.Value = youtubeCommentSpeed;
            commentTopBox.Value = youtubeCommentAreaTopPercent;
            commentBottomBox.Value = youtubeCommentAreaBottomPercent;
            // Each handler sends a fixed call by name, and RunPlayerCommand treats a returned 'ok'
            // as success.
            playButton.Click += (s, e) => RunPlayerCommand("return togglePlay();");
            backButton.Click += (s, e) => RunPlayerCommand("return seekBy(-10);");
            forwardButton.Click += (s, e) => RunPlayerCommand("return seekBy(10);");
            // TrackBar.Scroll fires only for user movement, so the seekBar.Value writes in
            // ShowPlayerStatus do not come back as seek commands.
            seekBar.Scroll += (s, e) => RunPlayerCommand("return setSeek(" + seekBar.Value + ");");
            muteButton.Click += (s, e) => RunPlayerCommand("return toggleMute();");
            volumeBar.Scroll += (s, e) => RunPlayerCommand("return setVolume(" + volumeBar.Value + ");");
            // SelectionChangeCommitted is raised only by a user selection, not by the
            // SelectedIndex writes in ShowPlayerStatus, so status polling does not resend the
            // speed. Item text such as 1.25 becomes a numeric JavaScript literal.
            speedBox.SelectionChangeCommitted += (s, e) => RunPlayerCommand("return setSpeed(" + speedBox.SelectedItem + ");");
            // The quality name is serialized to a quoted, escaped JSON string so it is a valid
            // string literal inside the script; a null selection becomes null.
            qualityBox.SelectionChangeCommitted += (s, e) => RunPlayerCommand("return setQuality(" + new JavaScriptSerializer().Serialize(qualityBox.SelectedItem) + ");");
            captionsButton.Click += (s, e) => RunPlayerCommand("return toggleCaptions();");
            theaterButton.Click += (s, e) => RunPlayerCommand("return toggleTheater();");
            fullscreenButton.Click += (s, e) => RunPlayerCommand("return toggleFullscreen();");
            japaneseButton.Click += (s, e) => RunPlayerCommand("return enableJapaneseTranslation();");
            // The checkbox state is written as the JavaScript literal true or false.
            commentsBox.CheckedChanged += (s, e) => RunPlayerCommand("return setCommentOverlay(" + (commentsBox.Checked ? "true" : "false") + ");");
            // All six inputs share one handler that reads every input, so changing any one of them
            // resends the full set.
            commentMaxBox.ValueChanged += CommentSettings_Changed;
            commentFontBox.ValueChanged += CommentSettings_Changed;
            commentColorBox.SelectionChangeCommitted += CommentSettings_Changed;
            commentSpeedBox.ValueChanged += CommentSettings_Changed;
            commentTopBox.ValueChanged += CommentSettings_Changed;
            commentBottomBox.ValueChanged += CommentSettings_Changed;
            statusTimer.Tick += StatusTimer_Tick;
            // Disposes the timer together with the form so it stops ticking after close.
            FormClosed += (s, e) => statusTimer.Dispose();
            // Docked at the bottom with a fixed height of 130 to hold the three rows built below.
            var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 130 };
            panel.Controls.AddRange(new Control[] {
                playButton, backButton, forwardButton, seekBar, timeLabel, muteButton, volumeBar,
                Caption("Speed"), speedBox, Caption("Quality"), qualityBox, captionsButton, theaterButton, fullscreenButton, japaneseButton,
                commentsBox, Caption("Max/s"), commentMaxBox, Caption("Font"), commentFontBox, Caption("Colour"), commentColorBox,
                Caption("Speed %"), commentSpeedBox, Caption("Top %"), commentTopBox, Caption("Bottom %"), commentBottomBox, resultLabel,
                channelIcon, channelLabel, subscriberLabel, titleLabel, viewerLabel, publishedLabel });
            // The flow breaks after japaneseButton and resultLabel split the strip into three
            // rows: playback controls, then comment settings with the result label, then channel
            // and video details.
            panel.SetFlowBreak(japaneseButton, true);
            panel.SetFlowBreak(resultLabel, true);
            return panel;
        }

        /// <summary>
        /// Builds a plain auto-sized text label that serves as the caption in front of an input.
        /// </summary>
        private static Label Caption(string text) {
            return new Label { Text = text, AutoSize = true };
        }

        /// <summary>
        /// Reads all six comment inputs into the form's fields, whichever one raised the event, and
        /// only then sends the refresh command.
        /// </summary>
        private void CommentSettings_Changed(object sender, EventArgs e) {
            youtubeCommentMaxPerSecond = (int)commentMaxBox.Value;
            youtubeCommentFontSize = (int)commentFontBox.Value;
            // The selected item is one of the two boxed enum values added in CreatePlayerPanel, so
            // it unboxes straight to the enum.
            youtubeCommentColorMode = (YouTubeCommentColorMode)commentColorBox.SelectedItem;
            youtubeCommentSpeed = (int)commentSpeedBox.Value;
            youtubeCommentAreaTopPercent = (int)commentTopBox.Value;
            youtubeCommentAreaBottomPercent = (int)commentBottomBox.Value;
            RunPlayerCommand("return refreshCommentOverlaySettings();");
        }

        /// <summary>Runs one command in the page and shows its result unless it is 'ok'.</summary>
        private async void RunPlayerCommand(string command) {
            // async void: the script runs in the page, and the continuation returns to the UI
            // thread, so the label can be written directly.
            var result = await RunPageScriptAsync(BuildYouTubeCommandScript(command));
            // A null result, from an uninitialized view or a disposed form, leaves the label as it
            // was; 'ok' clears it; any other text is shown as is.
            if (result != null) resultLabel.Text = result == "ok" ? string.Empty : result;
        }

        /// <summary>Runs a script that returns a string and decodes the JSON string that comes back.</summary>
        private async Task<string> RunPageScriptAsync(string script) {
            // CoreWebView2 is null until WebView2 has initialized; in that case nothing runs and
            // callers get null.
            if (webView.CoreWebView2 == null) return null;
            // ExecuteScriptAsync returns the script's value as JSON text, so a returned string
            // arrives quoted, e.g. "ok" including its quotes.
            var json = await webView.ExecuteScriptAsync(script);
            // The form can close during the await, so a disposed form yields null rather than a
            // value that would be applied to disposed controls. Deserialize<string> removes the
            // JSON quoting and escapes.
            return IsDisposed ? null : new JavaScriptSerializer().Deserialize<string>(json);
        }

        private async void StatusTimer_Tick(object sender, EventArgs e) {
            // Skips this tick if the previous status round trip has not finished, so only one runs
            // at a time and results are applied in order.
            if (statusRunning) return;
            statusRunning = true;
            try {
                var text = await RunPageScriptAsync(BuildYouTubeStatusScript());
                // The decoded string is itself the JSON produced by JSON.stringify in the status
                // script, so it is parsed a second time into a dictionary. Null text skips the
                // update.
                if (text != null) ShowPlayerStatus(new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(text));
            } finally {
                // Cleared in finally so that a failing script or parse does not leave polling
                // blocked.
                statusRunning = false;
            }
        }

        /// <summary>
        /// Applies one status object to the controls. The status script always sets every key read
        /// here by indexer; only quality can be absent, hence TryGetValue.
        /// </summary>
        private void ShowPlayerStatus(Dictionary<string, object> status) {
            // JavaScriptSerializer picks the numeric type for each JSON number, so Convert with
            // invariant culture is used instead of a cast. current comes from the player's
            // getCurrentTime, else the video's currentTime, else 0.
            var current = Convert.ToDouble(status["current"], CultureInfo.InvariantCulture);
            // duration falls back the same way; if it is still 0, it is parsed from the player's
            // duration text, e.g. 1:02:05 gives 3725.
            var duration = Convert.ToDouble(status["duration"], CultureInfo.InvariantCulture);
            var url = (string)status["url"];
            // Keeps the address box in step with page navigation, but not while the box has focus,
            // so the user's typing is not overwritten.
            if (!addressBox.Focused && addressBox.Text != url) addressBox.Text = url;
            titleLabel.Text = (string)status["title"];
            // found is true when either a player element or a video element exists; otherwise the
            // time label shows 'no video'.
            timeLabel.Text = (bool)status["found"] ? FormatPlayerTime(current) + " / " + FormatPlayerTime(duration) : "no video";
            // Maps the position onto 0–1000, e.g. 30 s of 120 s gives 250. The value is clamped
            // because TrackBar.Value throws outside its range, and it is 0 when duration is 0 to
            // avoid a division by zero.
            seekBar.Value = duration > 0 ? (int)Math.Max(0, Math.Min(seekBar.Maximum, current / duration * seekBar.Maximum)) : 0;
            // paused comes from the numeric player state, where only state 1 counts as playing;
            // without a state it uses the video's paused flag.
            playButton.Text = (bool)status["paused"] ? "Play" : "Pause";
            // volume is the player's getVolume, or else the video's volume times 100 (0 when
            // muted); it is clamped again so the TrackBar never receives an out-of-range value.
            volumeBar.Value = Math.Max(0, Math.Min(volumeBar.Maximum, Convert.ToInt32(status["volume"], CultureInfo.InvariantCulture)));
            muteButton.Text = (bool)status["muted"] ? "Unmute" : "Mute";
            // The rate is formatted in invariant culture to match the item text: 1.5 gives "1.5"
            // at index 5 and 1 gives "1" at index 3; a rate not in the list gives -1, which clears
            // the selection.
            speedBox.SelectedIndex = speedBox.Items.IndexOf(Convert.ToDouble(status["rate"], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            // qualities is always an array, empty when the player lacks getAvailableQualityLevels;
            // it is cast to IEnumerable because the serializer chooses the collection type.
            var qualities = ((IEnumerable)status["qualities"]).Cast<object>().ToArray();
            // The list is rebuilt only when the page's quality levels differ, so an open dropdown
            // is not cleared every second; element-wise Equals compares the quality strings by
            // value.
            if (!qualities.SequenceEqual(qualityBox.Items.Cast<object>())) {
                qualityBox.Items.Clear();
                qualityBox.Items.AddRange(qualities);
            }
            object quality;
            // quality is present only when the player exposes getPlaybackQuality; a missing key or
            // an unknown name gives -1 and clears the selection.
            qualityBox.SelectedIndex = status.TryGetValue("quality", out quality) ? qualityBox.Items.IndexOf(quality) : -1;
            // viewerText first tries visible live-viewer text. For live videos it then tries only
            // rolling or direct live counts. Otherwise it tries view counts from the page, the
            // player response, a meta tag and ytInitialData, and it may end up empty.
            viewerLabel.Text = (string)status["viewerText"];
            // publishedText is the first relative date, absolute yyyy-mm-dd style date, or
            // streamed/published phrase found in the info lines after view and viewer counts are
            // stripped out.
            publishedLabel.Text = (string)status["publishedText"];
            channelLabel.Text = (string)status["channelName"];
            subscriberLabel.Text = (string)status["subscriberText"];
            // channelIconUrl is the first avatar image source found by the selectors, or empty.
            var icon = (string)status["channelIconUrl"];
            // Assigning ImageLocation starts a new image load, so it is written only when the
            // address actually changes.
            if (channelIcon.ImageLocation != icon) channelIcon.ImageLocation = icon;
        }

        /// <summary>
        /// Formats whole seconds as m:ss, or as h:mm:ss from one hour up; e.g. 65.9 gives 1:05 and
        /// 3725 gives 1:02:05, and negative input clamps to 0:00.
        /// </summary>
        private static string FormatPlayerTime(double seconds) {
            // Floor drops the fraction first, so the display never rounds up to a second that has
            // not been reached yet.
            var time = TimeSpan.FromSeconds(Math.Max(0, Math.Floor(seconds)));
            // TotalHours is used instead of Hours so that lengths past a day still show total
            // hours, e.g. 90000 s gives 25:00:00.
            return time.TotalHours >= 1
                ? string.Format("{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds)
                : string.Format("{0}:{1:00}", time.Minutes, time.Seconds);
        }

        /// <summary>
        /// Builds the page-side status script. It returns a fresh string on each call and has no
        /// dependence on form state, so it can be run on any tab. When the script runs through
        /// WebView2's ExecuteScriptAsync, the result comes back as JSON text that holds a JSON
        /// string. The caller must decode it once to get the string and then again to get the
        /// object. Field names in the object literal are the contract with whatever reads this
        /// result.
        /// </summary>
        private static string BuildYouTubeStatusScript() {
            // Runs as one self-invoking function that returns JSON.stringify of a single object.
            // The player is #movie_player or .html5-video-player, and the video is the player's
            // own video element or, failing that, the largest video on the page by area. Every
            // player API call is guarded by a function check and try/catch, and finite() replaces
            // null, NaN or Infinity with a fallback. Doubled quotes in the verbatim string become
            // single quote characters in the script. Rolling live counts are read by sorting
            // single-digit nodes left to right and keeping one per column.
            return @"
(function(){
  var player = document.querySelector('#movie_player') || document.querySelector('.html5-video-player');
  function getVideo() {
    var fromPlayer = player ? player.querySelector('video') : null;
    if (fromPlayer) return fromPlayer;
    var videos = Array.prototype.slice.call(document.querySelectorAll('video'));
    if (!videos.length) return null;
    videos.sort(function(a, b) {
      var ar = a.getBoundingClientRect();
      var br = b.getBoundingClientRect();
      return (br.width * br.height) - (ar.width * ar.height);
    });
    return videos[0];
  }
  var video = getVideo();
  function finite(value, fallback) {
    var number = value === null ? NaN : Number(value);
    return isFinite(number) ? number : fallback;
  }
  function call(method) {
    try {
      if (player && typeof player[method] === 'function') return player[method]();
    } catch (_) {}
    return null;
  }
  function parseTimeText(text) {
    if (!text) return 0;
    var parts = String(text).trim().split(':').map(function(part) { return parseInt(part, 10) || 0; });
    var seconds = 0;
    for (var i = 0; i < parts.length; i++) seconds = seconds * 60 + parts[i];
    return seconds;
  }
  function cleanText(value) {
    return String(value || '').replace(/\s+/g, ' ').trim();
  }
  function formatViewCount(value) {
    var number = Number(value);
    if (!isFinite(number) || number <= 0) return '';
    try {
      return number.toLocaleString('ja-JP') + '回視聴';
    } catch (_) {
      return String(number) + '回視聴';
    }
  }
  function getPlayerResponse() {
    try {
      if (window.ytInitialPlayerResponse) return window.ytInitialPlayerResponse;
    } catch (_) {}
    try {
      return player && typeof player.getPlayerResponse === 'function' ? player.getPlayerResponse() : null;
    } catch (_) {}
    return null;
  }
  function isLiveVideo() {
    var response = getPlayerResponse();
    try {
      if (response && response.videoDetails && response.videoDetails.isLiveContent) return true;
    } catch (_) {}
    try {
      if (response && response.playabilityStatus && response.playabilityStatus.liveStreamability) return true;
    } catch (_) {}
    try {
      var badge = document.querySelector('.ytp-live-badge, .ytp-live');
      if (badge) {
        var rect = badge.getBoundingClientRect();
        var style = getComputedStyle(badge);
        var badgeVisible = rect.width > 0 && rect.height > 0 && style.visibility !== 'hidden' && style.display !== 'none';
        var badgeText = cleanText(badge.innerText || badge.textContent || badge.getAttribute('aria-label') || '');
        if (badgeVisible && /ライブ|LIVE/i.test(badgeText)) return true;
      }
    } catch (_) {}
    return false;
  }
  function getViewerText() {
    var livePattern = /[0-9０-９,.，]+\s*(?:[万億KMBkmb]\s*)?(?:人が視聴中|視聴中)|[0-9,.]+\s*(?:[KMBkmb]\s*)?(?:watching|watching now)/i;
    var viewPattern = /[0-9０-９,.，]+\s*(?:[万億KMBkmb]\s*)?回視聴|[0-9,.]+\s*(?:[KMBkmb]\s*)?views/i;
    function isVisibleNode(node) {
      try {
        var rect = node.getBoundingClientRect();
        var style = getComputedStyle(node);
        return rect.width > 0 && rect.height > 0 && style.visibility !== 'hidden' && style.display !== 'none' && Number(style.opacity || 1) > 0;
      } catch (_) {}
      return false;
    }
    function matchText(value, pattern) {
      value = cleanText(value);
      var match = value ? value.match(pattern) : null;
      return match ? match[0] : '';
    }
    function nodeText(node) {
      if (!node) return '';
      var text = cleanText(node.innerText || node.textContent || '');
      if (!text && node.getAttribute) text = cleanText(node.getAttribute('aria-label') || '');
      return text;
    }
    function isDigitRollingText(value) {
      var lines = String(value || '').split(/\r?\n/);
      var digitLines = 0;
      for (var i = 0; i < lines.length; i++) {
        if (/^[0-9０-９]$/.test(cleanText(lines[i]))) digitLines++;
      }
      return digitLines >= 10;
    }
    function readVisibleRollingLiveText() {
      var roots = document.querySelectorAll('ytd-watch-flexy[video-id] #primary ytd-watch-info-text, ytd-watch-flexy[video-id] #primary #info-container');
      for (var r = 0; r < roots.length; r++) {
        var root = roots[r];
        var rawRootText = root.innerText || root.textContent || '';
        if (!/人が視聴中|視聴中|watching/i.test(rawRootText)) continue;
        if (!isVisibleNode(root) || !isDigitRollingText(rawRootText)) continue;
        var rootRect = root.getBoundingClientRect();
        var nodes = Array.prototype.slice.call(root.querySelectorAll('*'));
        var digits = [];
        for (var i = 0; i < nodes.length; i++) {
          var text = cleanText(nodes[i].innerText || nodes[i].textContent || '');
          if (!/^[0-9０-９]$/.test(text)) continue;
          var rect = nodes[i].getBoundingClientRect();
          if (rect.width <= 0 || rect.height <= 0) continue;
          var centerY = rect.top + rect.height / 2;
          if (centerY < rootRect.top - 1 || centerY > rootRect.bottom + 1) continue;
          digits.push({ x: rect.left, y: rect.top, value: text });
        }
        if (!digits.length) continue;
        digits.sort(function(a, b) { return a.x - b.x || a.y - b.y; });
        var picked = [];
        for (var d = 0; d < digits.length; d++) {
          if (picked.length && Math.abs(picked[picked.length - 1].x - digits[d].x) < 3) continue;
          picked.push(digits[d]);
        }
        var value = picked.map(function(d) { return d.value; }).join('').replace(/[０-９]/g, function(ch) { return String.fromCharCode(ch.charCodeAt(0) - 0xFEE0); });
        if (/^[0-9]{1,7}$/.test(value)) return value + ' 人が視聴中';
      }
      return '';
    }
    function firstCleanVisibleLiveText() {
      var visibleSelectors = [
        'ytd-watch-flexy[video-id] #primary ytd-watch-info-text',
        'ytd-watch-flexy[video-id] #primary #info-container',
        'ytd-watch-flexy[video-id] #primary yt-formatted-string#info'
      ];
      for (var s = 0; s < visibleSelectors.length; s++) {
        var nodes = document.querySelectorAll(visibleSelectors[s]);
        for (var n = 0; n < nodes.length; n++) {
          if (!isVisibleNode(nodes[n])) continue;
          var raw = nodes[n].innerText || nodes[n].textContent || '';
          if (isDigitRollingText(raw)) continue;
          var matched = matchText(raw, livePattern);
          if (matched) return matched;
        }
      }
      return '';
    }
    function firstDirectLiveText() {
      var directSelectors = [
        'ytd-watch-flexy[video-id] #primary ytd-video-view-count-renderer',
        'ytd-watch-flexy[video-id] #primary .view-count',
        'ytd-video-primary-info-renderer ytd-video-view-count-renderer',
        'ytd-video-primary-info-renderer .view-count'
      ];
      for (var s = 0; s < directSelectors.length; s++) {
        var nodes = document.querySelectorAll(directSelectors[s]);
        for (var n = 0; n < nodes.length; n++) {
          var matched = matchText(nodeText(nodes[n]), livePattern);
          if (matched) return matched;
        }
      }
      return '';
    }
    function firstCurrentVisibleViewText() {
      var viewSelectors = [
        'ytd-watch-flexy[video-id] #primary #view-count',
        'ytd-watch-flexy[video-id] #primary ytd-watch-info-text #view-count',
        'ytd-watch-flexy[video-id] #primary ytd-video-view-count-renderer',
        'ytd-watch-flexy[video-id] #primary .view-count'
      ];
      for (var s = 0; s < viewSelectors.length; s++) {
        var nodes = document.querySelectorAll(viewSelectors[s]);
        for (var n = 0; n < nodes.length; n++) {
          var ariaMatched = matchText(nodes[n].getAttribute && nodes[n].getAttribute('aria-label'), viewPattern);
          if (ariaMatched) return ariaMatched;
          var raw = nodes[n].innerText || nodes[n].textContent || '';
          var textMatched = matchText(raw, viewPattern);
          if (textMatched && !isDigitRollingText(raw)) return textMatched;
        }
      }
      return '';
    }
    function visibleNodeText(node) {
      if (!node || !isVisibleNode(node)) return '';
      return nodeText(node);
    }
    function mainWatchMetadata() {
      var flexy = document.querySelector('ytd-watch-flexy[video-id]');
      var candidates = [];
      if (flexy) {
        var primary = flexy.querySelector('#primary');
        if (primary) candidates.push(primary.querySelector('ytd-watch-metadata'));
        candidates.push(flexy.querySelector('ytd-watch-metadata'));
      }
      var all = document.querySelectorAll('ytd-watch-metadata');
      for (var i = 0; i < all.length; i++) candidates.push(all[i]);
      for (var c = 0; c < candidates.length; c++) {
        if (candidates[c] && isVisibleNode(candidates[c])) return candidates[c];
      }
      return null;
    }
    function firstMatchInRoot(root, selectors, pattern, includeRoot) {
      if (!root || !isVisibleNode(root)) return '';
      if (includeRoot !== false) {
        var rootMatch = matchText(nodeText(root), pattern);
        if (rootMatch) return rootMatch;
      }
      var seen = [];
      for (var s = 0; s < selectors.length; s++) {
        var nodes = root.querySelectorAll(selectors[s]);
        for (var n = 0; n < nodes.length; n++) {
          if (seen.indexOf(nodes[n]) >= 0 || !isVisibleNode(nodes[n])) continue;
          seen.push(nodes[n]);
          var matched = matchText(visibleNodeText(nodes[n]), pattern);
          if (matched) return matched;
          var ariaMatched = matchText(nodes[n].getAttribute && nodes[n].getAttribute('aria-label'), pattern);
          if (ariaMatched) return ariaMatched;
        }
      }
      return '';
    }
    var liveVideo = isLiveVideo();
    var metadata = mainWatchMetadata();
    var cleanVisibleLiveText = firstCleanVisibleLiveText();
    if (cleanVisibleLiveText) return cleanVisibleLiveText;
    if (liveVideo) {
      var rollingLiveText = readVisibleRollingLiveText();
      if (rollingLiveText) return rollingLiveText;
      var directLiveTextForLive = firstDirectLiveText();
      if (directLiveTextForLive) return directLiveTextForLive;
      return '';
    }
    var currentVisibleViewText = firstCurrentVisibleViewText();
    if (currentVisibleViewText) return currentVisibleViewText;
    var responseForViews = getPlayerResponse();
    try {
      var detailsTextFromResponse = formatViewCount(responseForViews && responseForViews.videoDetails && responseForViews.videoDetails.viewCount);
      if (detailsTextFromResponse) return detailsTextFromResponse;
    } catch (_) {}
    try {
      var microformatCountFromResponse = responseForViews && responseForViews.microformat && responseForViews.microformat.playerMicroformatRenderer && responseForViews.microformat.playerMicroformatRenderer.viewCount;
      var microformatTextFromResponse = formatViewCount(microformatCountFromResponse);
      if (microformatTextFromResponse) return microformatTextFromResponse;
    } catch (_) {}
    var directLiveText = firstDirectLiveText();
    if (directLiveText) return directLiveText;
    var liveText = firstMatchInRoot(metadata, ['ytd-video-view-count-renderer', '.view-count'], livePattern, false);
    if (liveText) return liveText;
    if (liveVideo) return '';
    var viewText = firstMatchInRoot(metadata, ['ytd-watch-info-text', '#info-container', '#info', 'ytd-video-view-count-renderer', '.view-count'], viewPattern);
    if (viewText) return viewText;
    var metaCount = document.querySelector('meta[itemprop=""interactionCount""]');
    if (metaCount) {
      var metaText = formatViewCount(metaCount.getAttribute('content'));
      if (metaText) return metaText;
    }
    var response = getPlayerResponse();
    try {
      var detailsText = formatViewCount(response && response.videoDetails && response.videoDetails.viewCount);
      if (detailsText) return detailsText;
    } catch (_) {}
    try {
      var microformatCount = response && response.microformat && response.microformat.playerMicroformatRenderer && response.microformat.playerMicroformatRenderer.viewCount;
      var microformatText = formatViewCount(microformatCount);
      if (microformatText) return microformatText;
    } catch (_) {}
    function textOf(value) {
      if (!value) return '';
      if (typeof value === 'string' || typeof value === 'number') return String(value);
      if (value.simpleText) return value.simpleText;
      if (value.runs && value.runs.length) return value.runs.map(function(run) { return run.text || ''; }).join('');
      return '';
    }
    function findViewText(root, seen) {
      if (!root || typeof root !== 'object') return '';
      seen = seen || [];
      if (seen.indexOf(root) >= 0) return '';
      seen.push(root);
      var ownText = textOf(root);
      if (viewPattern.test(ownText)) return ownText;
      if (root.viewCount) {
        var viewText = textOf(root.viewCount);
        if (viewPattern.test(viewText)) return viewText;
        var formatted = formatViewCount(viewText);
        if (formatted) return formatted;
      }
      if (Array.isArray(root)) {
        for (var a = 0; a < root.length; a++) {
          var arrayText = findViewText(root[a], seen);
          if (arrayText) return arrayText;
        }
        return '';
      }
      for (var key in root) {
        if (!Object.prototype.hasOwnProperty.call(root, key)) continue;
        var childText = findViewText(root[key], seen);
        if (childText) return childText;
      }
      return '';
    }
    try {
      var initialText = findViewText(window.ytInitialData);
      if (initialText) return initialText;
    } catch (_) {}
    return '';
  }
  function getPublishedText() {
    var selectors = [
      'ytd-watch-info-text',
      'ytd-watch-metadata #info-container',
      'ytd-watch-metadata #info',
      'ytd-video-primary-info-renderer #info',
      '#info-strings',
      '#date'
    ];
    var candidates = [];
    function isDigitRollingInfoText(value) {
      var lines = String(value || '').split(/\r?\n/);
      var digitLines = 0;
      for (var i = 0; i < lines.length; i++) {
        if (/^[0-9０-９]$/.test(cleanText(lines[i]))) digitLines++;
      }
      return digitLines >= 10;
    }
    function addCandidate(value) {
      if (isDigitRollingInfoText(value)) return;
      value = cleanText(value);
      if (!value) return;
      var pieces = value.split(/[•・]/);
      for (var i = 0; i < pieces.length; i++) {
        var part = cleanText(pieces[i])
          .replace(/[0-9０-９,.，]+\s*(人が視聴中|視聴中|回視聴)/g, '')
          .replace(/\b[0-9,.]+\s*(watching|views)\b/ig, '')
          .trim();
        if (!part) continue;
        var relative = part.match(/[0-9０-９]+\s*(?:秒|分|時間|日|週間|か月|ヶ月|年)\s*前|[0-9]+\s*(?:seconds?|minutes?|hours?|days?|weeks?|months?|years?)\s*ago/i);
        if (relative) {
          candidates.push(relative[0]);
          continue;
        }
        var absolute = part.match(/[0-9]{4}[\/.-][0-9]{1,2}[\/.-][0-9]{1,2}/);
        if (absolute) {
          candidates.push(absolute[0]);
          continue;
        }
        if (/(配信|公開|プレミア公開|ライブ|streamed|premiered|published)/i.test(part)) {
          candidates.push(part);
        }
      }
    }
    for (var s = 0; s < selectors.length; s++) {
      var nodes = document.querySelectorAll(selectors[s]);
      for (var n = 0; n < nodes.length; n++) {
        addCandidate(nodes[n].getAttribute && nodes[n].getAttribute('aria-label'));
        var lines = String(nodes[n].innerText || nodes[n].textContent || '').split(/\r?\n/);
        for (var l = 0; l < lines.length; l++) {
          addCandidate(lines[l]);
        }
      }
    }
    return candidates.length ? candidates[0] : '';
  }
  function firstText(selectors) {
    for (var i = 0; i < selectors.length; i++) {
      var nodes = document.querySelectorAll(selectors[i]);
      for (var n = 0; n < nodes.length; n++) {
        var text = cleanText(nodes[n].innerText || nodes[n].textContent || nodes[n].getAttribute('aria-label') || '');
        if (text) return text;
      }
    }
    return '';
  }
  function firstImage(selectors) {
    for (var i = 0; i < selectors.length; i++) {
      var nodes = document.querySelectorAll(selectors[i]);
      for (var n = 0; n < nodes.length; n++) {
        var src = nodes[n].currentSrc || nodes[n].src || nodes[n].getAttribute('src') || '';
        if (src) return src;
      }
    }
    return '';
  }
  var result = { found: !!video || !!player, url: location.href, title: document.title };
  var playerState = call('getPlayerState');
  var playerCurrent = call('getCurrentTime');
  var playerDuration = call('getDuration');
  var playerVolume = call('getVolume');
  var playerMuted = call('isMuted');
  var playerRate = call('getPlaybackRate');
  var durationText = document.querySelector('.ytp-time-duration');
  result.current = finite(playerCurrent, video ? finite(video.currentTime, 0) : 0);
  result.duration = finite(playerDuration, video ? finite(video.duration, 0) : 0);
  if ((!result.duration || result.duration <= 0) && durationText) {
    result.duration = parseTimeText(durationText.textContent);
  }
  if (typeof playerState === 'number') {
    result.paused = playerState !== 1;
  } else {
    result.paused = video ? !!video.paused : true;
  }
  result.volume = Math.round(finite(playerVolume, video ? ((video.muted ? 0 : video.volume) * 100) : 0));
  result.muted = typeof playerMuted === 'boolean' ? playerMuted : (video ? !!video.muted : false);
  result.rate = finite(playerRate, video ? finite(video.playbackRate, 1) : 1);
  result.viewerText = getViewerText();
  result.publishedText = getPublishedText();
  result.channelName = firstText(['#owner #channel-name #text', 'ytd-watch-metadata ytd-channel-name #text', '#upload-info #channel-name #text', 'ytd-video-owner-renderer ytd-channel-name #text']);
  result.subscriberText = firstText(['#owner-sub-count', '#owner #owner-sub-count', '#upload-info #owner-sub-count', 'yt-formatted-string#owner-sub-count']);
  result.channelIconUrl = firstImage(['#owner #avatar img', 'ytd-video-owner-renderer #avatar img', '#upload-info #avatar img', 'ytd-channel-name img']);
  if (video) {
    result.found = true;
  }
  result.qualities = [];
  try {
    if (player && typeof player.getAvailableQualityLevels === 'function') {
      result.qualities = player.getAvailableQualityLevels() || [];
    }
  } catch (_) {}
  try {
    if (player && typeof player.getPlaybackQuality === 'function') {
      result.quality = player.getPlaybackQuality() || '';
    }
  } catch (_) {}
  return JSON.stringify(result);
})();";
}
    }
}

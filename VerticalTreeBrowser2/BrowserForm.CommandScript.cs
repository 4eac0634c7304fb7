/*
 * Builds one immediately invoked JavaScript program for a YouTube page. It embeds the form's
 * comment-overlay settings as an object literal, defines player helpers, and then runs a
 * caller-supplied command that can call them. Each player helper first tries the page player
 * element's own methods, then falls back to the player's video (or the largest video element), a
 * player button or a synthetic key press. The scrolling-comment overlay keeps its timer, pools and
 * seen keys on window.__vttbCommentFlow, so they survive between runs on one page, and each run
 * only swaps in fresh settings. That state is wiped whenever the detected video key changes.
 */
using System.Globalization;
using System.Windows.Forms;
using static VerticalTreeBrowser3.BrowserForm;

namespace VerticalTreeBrowser2
{
    internal sealed partial class BrowserForm : Form
    {
        /// <summary>
        /// Caps how many comments start per second; the default is 6. The script clamps it again to
        /// 1–40 and uses 6 when it parses as zero. A one-second window counts every spawned comment
        /// and refuses more once the count reaches this cap, and both live loops and normal bursts
        /// stop at it. The normal rate is pool size divided by video duration, kept between 0.2 and
        /// this cap. For example, 300 pooled comments over a 600-second video give 0.5 per tick, so
        /// the fractional carry releases one comment every second tick.
        /// </summary>
        private int youtubeCommentMaxPerSecond = 6;
        /// <summary>
        /// Comment font size in pixels; the script clamps it to 6–80 and falls back to 26 when it
        /// parses as zero. Each lane is font size plus 8 pixels tall, with at most 32 lanes, and a
        /// comment picks a lane at random. For example, a 360-pixel overlay with the full area and
        /// size 26 gives floor(360/34) = 10 lanes. The lowest top is 360 − 28 = 332, so lane 3 sits
        /// at round(332·3/9) = 111 pixels.
        /// </summary>
        private int youtubeCommentFontSize = 26;
        /// <summary>
        /// Random10 becomes 'random10', which gives each spawned comment one of ten fixed colors
        /// picked at random. Every other value becomes 'white'.
        /// </summary>
        private YouTubeCommentColorMode youtubeCommentColorMode = YouTubeCommentColorMode.White;
        /// <summary>
        /// Speed value, turned into seconds by GetYouTubeCommentAnimationSeconds and written with
        /// at most three decimals. The script clamps those seconds to 3–20, uses 8 when they parse
        /// as zero, and sets them as the animation duration. Over that time a comment slides from
        /// the right edge to fully off the left edge, then removes itself on animationend. Changed
        /// values reach the page only when a command reruns this script.
        /// refreshCommentOverlaySettings then stores the new object and restarts the polling
        /// interval.
        /// </summary>
        private int youtubeCommentSpeed = 100;
        /// <summary>
        /// Top edge of the band comments may use, as a percent of overlay height, clamped to 0–100.
        /// If the bottom is not greater than the top after clamping, the script falls back to the
        /// full 0–100 band, so an empty or inverted band never hides every comment.
        /// </summary>
        private int youtubeCommentAreaTopPercent = 0;
        /// <summary>
        /// Bottom edge of the comment band in percent; a value that parses as zero becomes 100. For
        /// example, top 20 and bottom 60 on a 400-pixel overlay give a band of 80 to ceil(240) =
        /// 240. With size 26 that holds floor(160/34) = 4 lanes, spaced from 80 to min(372, 212) =
        /// 212, which puts them at 80, 124, 168 and 212.
        /// </summary>
        private int youtubeCommentAreaBottomPercent = 100;

        /// <summary>
        /// Numbers are written with InvariantCulture so the decimal separator is always a dot; a
        /// comma, as in 7,5, would break the object literal. The command text is spliced verbatim
        /// into a try block after every helper is defined. A command such as return seekBy(10);
        /// therefore yields that helper's status, such as 'ok', 'no-video', 'quality-unavailable'
        /// or 'comment-flow-on'. A command with no return yields 'ok', and a thrown error yields
        /// 'error: ' followed by its message.
        /// </summary>
        private string BuildYouTubeCommandScript(string command)
        {
            // pollCommentFlow runs every 1000 ms, or every 1800 ms when the page looks live. While
            // the video is paused or ended, it pauses item animations and spawns nothing. Live
            // pages read the last ten chat renderers from the page and any readable iframes, and
            // they unmark a seen key whose spawn was refused. Other pages pool DOM comments. When
            // that pool is empty, a single fetch using the ytcfg key and context follows
            // continuation tokens through /youtubei/v1/next. It stops after 80 requests, at 1000
            // pooled items, or when the overlay is turned off or the video changes.
            return
@"
(function(){
  var vttbCommentSettings = {
    maxPerSecond:" + ClampYouTubeCommentMaxPerSecond(youtubeCommentMaxPerSecond).ToString(CultureInfo.InvariantCulture) + @",
    fontSize:" + ClampYouTubeCommentFontSize(youtubeCommentFontSize).ToString(CultureInfo.InvariantCulture) + @",
    colorMode:'" + (youtubeCommentColorMode == YouTubeCommentColorMode.Random10 ? "random10" : "white") + @"',
    speedSeconds:" + GetYouTubeCommentAnimationSeconds(youtubeCommentSpeed).ToString("0.###", CultureInfo.InvariantCulture) + @",
    areaTop:" + ClampYouTubeCommentAreaPercent(youtubeCommentAreaTopPercent).ToString(CultureInfo.InvariantCulture) + @",
    areaBottom:" + ClampYouTubeCommentAreaPercent(youtubeCommentAreaBottomPercent).ToString(CultureInfo.InvariantCulture) + @"
  };
  function player(){ return document.querySelector('#movie_player') || document.querySelector('.html5-video-player'); }
  function video(){
    var p = player();
    var fromPlayer = p ? p.querySelector('video') : null;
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
  function clickPlayerButton(selector){
    var button = document.querySelector(selector);
    if (!button) return false;
    button.click();
    return true;
  }
  function sendPlayerKey(key, code){
    var target = player() || document.body;
    if (!target) return false;
    try { if (target.focus) target.focus(); } catch (_) {}
    ['keydown','keyup'].forEach(function(type){
      target.dispatchEvent(new KeyboardEvent(type, { key:key, code:code, bubbles:true, cancelable:true }));
    });
    return true;
  }
  function togglePlay(){
    var p = player();
    try {
      if (p && typeof p.getPlayerState === 'function') {
        var state = p.getPlayerState();
        if (state === 1 && typeof p.pauseVideo === 'function') { p.pauseVideo(); return 'ok'; }
        if (typeof p.playVideo === 'function') { p.playVideo(); return 'ok'; }
      }
    } catch (_) {}
    var target = video();
    if (!target) {
      if (clickPlayerButton('.ytp-play-button')) return 'ok';
      return 'no-video';
    }
    if (target.paused) {
      var promise = target.play();
      if (promise && promise.catch) promise.catch(function(){});
    } else {
      target.pause();
    }
    return 'ok';
  }
  function seekBy(seconds){
    var p = player();
    try {
      if (p && typeof p.seekTo === 'function') {
        var current = typeof p.getCurrentTime === 'function' ? Number(p.getCurrentTime()) || 0 : 0;
        var duration = typeof p.getDuration === 'function' ? Number(p.getDuration()) || 0 : 0;
        p.seekTo(Math.max(0, Math.min(duration || Number.MAX_SAFE_INTEGER, current + seconds)), true);
        return 'ok';
      }
    } catch (_) {}
    var target = video();
    if (!target) return 'no-video';
    var duration = isFinite(target.duration) ? target.duration : 0;
    target.currentTime = Math.max(0, Math.min(duration || Number.MAX_SAFE_INTEGER, target.currentTime + seconds));
    return 'ok';
  }
  function setSeek(value){
    var p = player();
    try {
      if (p && typeof p.seekTo === 'function') {
        var duration = typeof p.getDuration === 'function' ? Number(p.getDuration()) || 0 : 0;
        if (duration > 0) {
          p.seekTo(duration * ((parseInt(value, 10) || 0) / 1000), true);
          return 'ok';
        }
      }
    } catch (_) {}
    var target = video();
    if (!target || !isFinite(target.duration) || target.duration <= 0) return 'no-video';
    target.currentTime = target.duration * ((parseInt(value, 10) || 0) / 1000);
    return 'ok';
  }
  function toggleMute(){
    var p = player();
    try {
      if (p && typeof p.isMuted === 'function') {
        if (p.isMuted() && typeof p.unMute === 'function') p.unMute();
        else if (typeof p.mute === 'function') p.mute();
        return 'ok';
      }
    } catch (_) {}
    var target = video();
    if (!target) return 'no-video';
    target.muted = !target.muted;
    return 'ok';
  }
  function setVolume(value){
    var p = player();
    var volume = Math.max(0, Math.min(100, parseInt(value, 10) || 0));
    try {
      if (p && typeof p.setVolume === 'function') {
        p.setVolume(volume);
        if (volume > 0 && typeof p.unMute === 'function') p.unMute();
        if (volume === 0 && typeof p.mute === 'function') p.mute();
        return 'ok';
      }
    } catch (_) {}
    var target = video();
    if (!target) return 'no-video';
    target.volume = volume / 100;
    target.muted = volume === 0;
    return 'ok';
  }
  function setSpeed(value){
    var p = player();
    var speed = parseFloat(value);
    if (!isFinite(speed) || speed <= 0) speed = 1;
    try {
      if (p && typeof p.setPlaybackRate === 'function') {
        p.setPlaybackRate(speed);
        return 'ok';
      }
    } catch (_) {}
    var target = video();
    if (!target) return 'no-video';
    target.playbackRate = speed;
    return 'ok';
  }
  function toggleCaptions(){
    if (!clickPlayerButton('.ytp-subtitles-button')) sendPlayerKey('c', 'KeyC');
    return 'ok';
  }
  function toggleTheater(){
    if (!clickPlayerButton('.ytp-size-button')) sendPlayerKey('t', 'KeyT');
    return 'ok';
  }
  function toggleFullscreen(){
    if (document.fullscreenElement) return exitFullscreen();
    return enterFullscreen();
  }
  function enterFullscreen(){
    try {
      if (document.fullscreenElement) return 'ok';
      var p = player();
      var target = p || (video() && video().parentElement) || video() || document.documentElement;
      if (target && target.requestFullscreen) { target.requestFullscreen(); return 'ok'; }
    } catch (_) {}
    if (!clickPlayerButton('.ytp-fullscreen-button')) sendPlayerKey('f', 'KeyF');
    return 'ok';
  }
  function exitFullscreen(){
    try {
      if (document.fullscreenElement && document.exitFullscreen) { document.exitFullscreen(); return 'ok'; }
    } catch (_) {}
    if (document.fullscreenElement) {
      if (!clickPlayerButton('.ytp-fullscreen-button')) sendPlayerKey('f', 'KeyF');
    }
    return 'ok';
  }
  function cleanCommentText(value){
    return String(value || '').replace(/\s+/g, ' ').trim();
  }
  function currentVideoKeyForCommentFlow(){
    try {
      var response = window.ytInitialPlayerResponse || null;
      if (response && response.videoDetails && response.videoDetails.videoId) return String(response.videoDetails.videoId);
    } catch (_) {}
    try {
      var watch = document.querySelector('ytd-watch-flexy[video-id]');
      if (watch && watch.getAttribute('video-id')) return String(watch.getAttribute('video-id'));
    } catch (_) {}
    try {
      var url = new URL(location.href);
      var id = url.searchParams.get('v');
      if (id) return id;
      var match = url.pathname.match(/\/(?:shorts|live|embed)\/([^/?#]+)/);
      if (match && match[1]) return match[1];
    } catch (_) {}
    return String(location.href || '');
  }
  function resetCommentFlowForVideoChange(state, videoKey){
    if (!state) return;
    state.videoKey = videoKey;
    state.seen = {};
    state.nextLane = 0;
    state.normalPool = [];
    state.normalPoolKeys = {};
    state.normalRound = [];
    state.normalCarry = 0;
    state.fetchingNormal = false;
    state.triedNormalFetch = false;
    state.normalFetchStats = { normal: 0, replay: 0, requests: 0, tokens: 0, source: '' };
    try {
      var overlay = document.getElementById('__vttbCommentFlowOverlay');
      if (overlay) overlay.innerHTML = '';
    } catch (_) {}
  }
  function ensureCommentFlowVideoState(){
    var state = window.__vttbCommentFlow;
    if (!state) state = window.__vttbCommentFlow = { enabled:false, seen:{}, nextLane:0, timer:0, normalPool:[], normalPoolKeys:{}, normalRound:[], normalCarry:0 };
    var videoKey = currentVideoKeyForCommentFlow();
    if (!state.videoKey) {
      state.videoKey = videoKey;
    } else if (state.videoKey !== videoKey) {
      resetCommentFlowForVideoChange(state, videoKey);
    }
    return state;
  }
  function currentCommentSettings(){
    var state = window.__vttbCommentFlow || {};
    var settings = state.settings || vttbCommentSettings || {};
    var maxPerSecond = Math.max(1, Math.min(40, parseInt(settings.maxPerSecond, 10) || 6));
    var fontSize = Math.max(6, Math.min(80, parseInt(settings.fontSize, 10) || 26));
    var speedSeconds = Math.max(3, Math.min(20, parseFloat(settings.speedSeconds) || 8));
    var areaTop = Math.max(0, Math.min(100, parseInt(settings.areaTop, 10) || 0));
    var areaBottom = Math.max(0, Math.min(100, parseInt(settings.areaBottom, 10) || 100));
    if (areaBottom <= areaTop) {
      areaTop = 0;
      areaBottom = 100;
    }
    return {
      maxPerSecond: maxPerSecond,
      fontSize: fontSize,
      speedSeconds: speedSeconds,
      colorMode: settings.colorMode === 'random10' ? 'random10' : 'white',
      areaTop: areaTop,
      areaBottom: areaBottom
    };
  }
  function applyCommentFlowSettings(){
    var state = ensureCommentFlowVideoState();
    state.settings = vttbCommentSettings;
    return currentCommentSettings();
  }
  function randomCommentColor(){
    var colors = ['#ffffff','#ffe66d','#ff8fab','#7bdff2','#b2f7ef','#caffbf','#ffd6a5','#bdb2ff','#ffc6ff','#a0c4ff'];
    return colors[Math.floor(Math.random() * colors.length)] || '#ffffff';
  }
  function remainingCommentSlots(settings){
    var state = ensureCommentFlowVideoState();
    var now = Date.now();
    if (!state.emitWindowStart || now - state.emitWindowStart >= 1000) {
      state.emitWindowStart = now;
      state.emitWindowCount = 0;
    }
    return Math.max(0, settings.maxPerSecond - (state.emitWindowCount || 0));
  }
  function consumeCommentSlot(settings){
    var state = ensureCommentFlowVideoState();
    if (remainingCommentSlots(settings) <= 0) return false;
    state.emitWindowCount = (state.emitWindowCount || 0) + 1;
    return true;
  }
  function readCommentTextFrom(node, selectors){
    if (!node) return '';
    for (var i = 0; i < selectors.length; i++) {
      try {
        var found = node.querySelector(selectors[i]);
        var value = found ? cleanCommentText(found.innerText || found.textContent || found.getAttribute('aria-label') || '') : '';
        if (value) return value;
      } catch (_) {}
    }
    return '';
  }
  function pushCommentItem(items, seen, author, text, time){
    author = cleanCommentText(author) || 'YouTube';
    text = cleanCommentText(text);
    time = cleanCommentText(time);
    if (!text || text.length > 120) return;
    var key = author + '\n' + text + '\n' + time;
    if (seen[key]) return;
    seen[key] = true;
    items.push({ author: author, text: text, time: time });
  }
  function readableCommentDocuments(){
    var docs = [document];
    var frames = document.querySelectorAll('iframe');
    for (var i = 0; i < frames.length; i++) {
      try { if (frames[i].contentDocument) docs.push(frames[i].contentDocument); } catch (_) {}
    }
    return docs;
  }
  function readLiveCommentItems(limit){
    var items = [];
    var seen = {};
    var docs = readableCommentDocuments();
    for (var d = 0; d < docs.length; d++) {
      var nodes = [];
      try { nodes = docs[d].querySelectorAll('yt-live-chat-text-message-renderer, yt-live-chat-paid-message-renderer, yt-live-chat-membership-item-renderer, yt-live-chat-message-renderer'); } catch (_) { nodes = []; }
      for (var i = 0; i < nodes.length; i++) {
        var node = nodes[i];
        pushCommentItem(
          items,
          seen,
          readCommentTextFrom(node, ['#author-name', '#author-name span', '.author-name', '[id*=author-name]']),
          readCommentTextFrom(node, ['#message', '#message > span', '#content', 'yt-formatted-string', '#header-content-primary-column']),
          readCommentTextFrom(node, ['#timestamp', '.timestamp']));
      }
    }
    if (items.length > limit) items = items.slice(items.length - limit);
    return items;
  }
  function readNormalCommentItems(limit){
    var items = [];
    var seen = {};
    var roots = [];
    try {
      var comments = document.querySelector('#comments') || document.querySelector('ytd-comments') || document;
      roots = comments.querySelectorAll('ytd-comment-thread-renderer, ytd-comment-view-model, ytd-comment-renderer');
    } catch (_) { roots = []; }
    for (var i = 0; i < roots.length; i++) {
      var node = roots[i];
      pushCommentItem(
        items,
        seen,
        readCommentTextFrom(node, ['#author-text', '#author-text span', 'a#author-text', 'span.ytd-comment-view-model', '[id*=author-text]']),
        readCommentTextFrom(node, ['#content-text', 'yt-attributed-string#content-text', '#comment-content #content-text', 'yt-formatted-string#content-text']),
        readCommentTextFrom(node, ['#published-time-text', '#published-time-text a', 'span#published-time-text', 'a[href*=lc]']));
      if (items.length >= limit) break;
    }
    return items;
  }
  function addNormalPoolItems(items){
    var state = window.__vttbCommentFlow;
    if (!state || !items || !items.length) return;
    if (!state.normalPool) state.normalPool = [];
    if (!state.normalPoolKeys) state.normalPoolKeys = {};
    for (var i = 0; i < items.length; i++) {
      var item = items[i];
      var key = item.author + '\n' + item.text + '\n' + item.time;
      if (state.normalPoolKeys[key]) continue;
      state.normalPoolKeys[key] = true;
      state.normalPool.push(item);
    }
  }
  function videoDurationForCommentFlow(){
    var target = video();
    if (target && isFinite(target.duration) && target.duration > 0) return target.duration;
    var p = player();
    try {
      if (p && typeof p.getDuration === 'function') {
        var duration = Number(p.getDuration());
        if (isFinite(duration) && duration > 0) return duration;
      }
    } catch (_) {}
    return 600;
  }
  function normalCommentsPerSecond(){
    var state = window.__vttbCommentFlow || {};
    var poolSize = state.normalPool ? state.normalPool.length : 0;
    if (poolSize <= 0) return 0;
    var duration = videoDurationForCommentFlow();
    var settings = currentCommentSettings();
    return Math.max(0.2, Math.min(settings.maxPerSecond, poolSize / Math.max(1, duration)));
  }
  function pickNormalPoolItem(){
    var state = window.__vttbCommentFlow;
    if (!state || !state.normalPool || !state.normalPool.length) return null;
    if (!state.normalRound || state.normalRound.length === 0) {
      state.normalRound = state.normalPool.slice();
    }
    var index = Math.floor(Math.random() * state.normalRound.length);
    var item = state.normalRound[index];
    state.normalRound.splice(index, 1);
    return item;
  }
  function scheduleNormalCommentFlow(){
    var state = window.__vttbCommentFlow;
    if (!state || !state.enabled || isLiveForCommentFlow()) return;
    clearInterval(state.timer);
    state.timer = setInterval(pollCommentFlow, 1000);
  }
  function richText(value){
    if (!value) return '';
    if (typeof value === 'string' || typeof value === 'number') return cleanCommentText(value);
    if (value.simpleText) return cleanCommentText(value.simpleText);
    if (value.content) return cleanCommentText(value.content);
    if (value.text) return cleanCommentText(value.text);
    if (value.accessibility && value.accessibility.accessibilityData && value.accessibility.accessibilityData.label) return cleanCommentText(value.accessibility.accessibilityData.label);
    if (value.runs && value.runs.length) {
      return cleanCommentText(value.runs.map(function(run){ return run && run.text ? run.text : ''; }).join(''));
    }
    return '';
  }
  function collectCommentItemsFromObject(root, items, seen, maxItems){
    maxItems = maxItems || 1000;
    var stack = [root];
    var visited = [];
    var guard = 0;
    while (stack.length && guard < 22000 && items.length < maxItems) {
      guard++;
      var current = stack.pop();
      if (!current || typeof current !== 'object') continue;
      if (visited.indexOf(current) >= 0) continue;
      visited.push(current);
      var renderer = current.commentRenderer || current.commentViewModel || null;
      if (renderer) {
        pushCommentItem(
          items,
          seen,
          richText(renderer.authorText || renderer.author || renderer.authorName),
          richText(renderer.contentText || renderer.commentText || renderer.content || renderer.expandedBody || renderer.body),
          richText(renderer.publishedTimeText || renderer.publishedTime || renderer.timeText));
      }
      var payload = current.commentEntityPayload || null;
      if (payload) {
        pushCommentItem(
          items,
          seen,
          richText(payload.author && (payload.author.displayName || payload.author.name) || payload.authorText || payload.author),
          richText(payload.properties && (payload.properties.content || payload.properties.contentText) || payload.content || payload.commentText),
          richText(payload.properties && (payload.properties.publishedTime || payload.properties.publishedTimeText) || payload.publishedTimeText));
      }
      var thread = current.commentThreadRenderer || null;
      if (thread) {
        stack.push(thread.comment);
        stack.push(thread.replies);
      }
      if (Array.isArray(current)) {
        for (var a = 0; a < current.length; a++) stack.push(current[a]);
      } else {
        for (var key in current) {
          if (Object.prototype.hasOwnProperty.call(current, key)) stack.push(current[key]);
        }
      }
    }
  }
  function collectLiveChatItemsFromObject(root, items, seen, maxItems){
    maxItems = maxItems || 1000;
    var stack = [root];
    var visited = [];
    var guard = 0;
    while (stack.length && guard < 22000 && items.length < maxItems) {
      guard++;
      var current = stack.pop();
      if (!current || typeof current !== 'object') continue;
      if (visited.indexOf(current) >= 0) continue;
      visited.push(current);
      var renderer =
        current.liveChatTextMessageRenderer
        || current.liveChatPaidMessageRenderer
        || current.liveChatPaidStickerRenderer
        || current.liveChatMembershipItemRenderer
        || current.liveChatSponsorshipsGiftPurchaseAnnouncementRenderer
        || current.liveChatViewerEngagementMessageRenderer
        || null;
      if (renderer) {
        pushCommentItem(
          items,
          seen,
          richText(renderer.authorName || renderer.authorText || renderer.authorExternalChannelId),
          richText(renderer.message || renderer.headerSubtext || renderer.purchaseAmountText || renderer.stickerTooltip || renderer.tooltip),
          richText(renderer.timestampText || renderer.timestampUsec || renderer.timestamp));
      }
      if (current.addChatItemAction) stack.push(current.addChatItemAction.item);
      if (current.replayChatItemAction) {
        stack.push(current.replayChatItemAction.actions);
        stack.push(current.replayChatItemAction.videoOffsetTimeMsec);
      }
      if (Array.isArray(current)) {
        for (var a = 0; a < current.length; a++) stack.push(current[a]);
      } else {
        for (var key in current) {
          if (Object.prototype.hasOwnProperty.call(current, key)) stack.push(current[key]);
        }
      }
    }
  }
  function collectContinuationTokens(root){
    var tokens = [];
    var stack = [root];
    var visited = [];
    var guard = 0;
    while (stack.length && guard < 22000 && tokens.length < 200) {
      guard++;
      var current = stack.pop();
      if (!current || typeof current !== 'object') continue;
      if (visited.indexOf(current) >= 0) continue;
      visited.push(current);
      try {
        var token = current.continuationCommand && current.continuationCommand.token;
        if (token && tokens.indexOf(token) < 0) tokens.push(token);
      } catch (_) {}
      try {
        var endpointToken = current.continuationEndpoint && current.continuationEndpoint.continuationCommand && current.continuationEndpoint.continuationCommand.token;
        if (endpointToken && tokens.indexOf(endpointToken) < 0) tokens.push(endpointToken);
      } catch (_) {}
      try {
        var reloadToken = current.reloadContinuationData && current.reloadContinuationData.continuation;
        if (reloadToken && tokens.indexOf(reloadToken) < 0) tokens.push(reloadToken);
      } catch (_) {}
      try {
        var nextToken = current.nextContinuationData && current.nextContinuationData.continuation;
        if (nextToken && tokens.indexOf(nextToken) < 0) tokens.push(nextToken);
      } catch (_) {}
      try {
        var replayToken = current.liveChatReplayContinuationData && current.liveChatReplayContinuationData.continuation;
        if (replayToken && tokens.indexOf(replayToken) < 0) tokens.push(replayToken);
      } catch (_) {}
      try {
        var timedToken = current.timedContinuationData && current.timedContinuationData.continuation;
        if (timedToken && tokens.indexOf(timedToken) < 0) tokens.push(timedToken);
      } catch (_) {}
      try {
        var invalidationToken = current.invalidationContinuationData && current.invalidationContinuationData.continuation;
        if (invalidationToken && tokens.indexOf(invalidationToken) < 0) tokens.push(invalidationToken);
      } catch (_) {}
      if (Array.isArray(current)) {
        for (var a = 0; a < current.length; a++) stack.push(current[a]);
      } else {
        for (var key in current) {
          if (Object.prototype.hasOwnProperty.call(current, key)) stack.push(current[key]);
        }
      }
    }
    return tokens;
  }
  function addContinuationTokens(queue, seenTokens, tokens){
    if (!tokens || !tokens.length) return;
    for (var i = 0; i < tokens.length; i++) {
      var token = tokens[i];
      if (!token || seenTokens[token]) continue;
      seenTokens[token] = true;
      queue.push(token);
    }
  }
  function fetchNormalCommentsIfNeeded(){
    var state = ensureCommentFlowVideoState();
    if (!state || state.fetchingNormal || state.triedNormalFetch) return;
    state.triedNormalFetch = true;
    state.fetchingNormal = true;
    state.normalFetchStats = { normal: 0, replay: 0, requests: 0, tokens: 0, source: '' };
    (async function(){
      var videoKey = state.videoKey;
      try {
        var apiKey = '';
        var context = null;
        try { apiKey = window.ytcfg && window.ytcfg.get ? window.ytcfg.get('INNERTUBE_API_KEY') : ''; } catch (_) {}
        try { context = window.ytcfg && window.ytcfg.get ? window.ytcfg.get('INNERTUBE_CONTEXT') : null; } catch (_) {}
        if (!apiKey || !context) return;
        var initialItems = [];
        var initialSeen = {};
        collectCommentItemsFromObject(window.ytInitialData, initialItems, initialSeen, 1000);
        if (initialItems.length) {
          addNormalPoolItems(initialItems);
          state.normalFetchStats.normal += initialItems.length;
          state.normalFetchStats.source = 'initial-normal';
        }
        var replayInitialItems = [];
        var replayInitialSeen = {};
        collectLiveChatItemsFromObject(window.ytInitialData, replayInitialItems, replayInitialSeen, 1000);
        if (replayInitialItems.length) {
          addNormalPoolItems(replayInitialItems);
          state.normalFetchStats.replay += replayInitialItems.length;
          state.normalFetchStats.source = state.normalFetchStats.source || 'initial-replay';
        }
        var queue = [];
        var seenTokens = {};
        addContinuationTokens(queue, seenTokens, collectContinuationTokens(window.ytInitialData));
        state.normalFetchStats.tokens = queue.length;
        var loops = 0;
        while (queue.length && state.enabled && state.videoKey === videoKey && loops < 80 && (!state.normalPool || state.normalPool.length < 1000)) {
          loops++;
          var token = queue.shift();
          var response = await fetch('/youtubei/v1/next?prettyPrint=false&key=' + encodeURIComponent(apiKey), {
            method: 'POST',
            headers: { 'content-type': 'application/json' },
            body: JSON.stringify({ context: context, continuation: token })
          });
          state.normalFetchStats.requests++;
          if (!response || !response.ok) continue;
          var data = await response.json();
          if (state.videoKey !== videoKey) break;
          var items = [];
          var seen = {};
          collectCommentItemsFromObject(data, items, seen, 1000);
          var replayItems = [];
          var replaySeen = {};
          collectLiveChatItemsFromObject(data, replayItems, replaySeen, 1000);
          if (items.length) {
            addNormalPoolItems(items);
            state.normalFetchStats.normal += items.length;
            state.normalFetchStats.source = state.normalFetchStats.source || 'continuation-normal';
          }
          if (replayItems.length) {
            addNormalPoolItems(replayItems);
            state.normalFetchStats.replay += replayItems.length;
            state.normalFetchStats.source = state.normalFetchStats.source || 'continuation-replay';
          }
          addContinuationTokens(queue, seenTokens, collectContinuationTokens(data));
          state.normalFetchStats.tokens = Object.keys(seenTokens).length;
        }
        if (state.enabled && state.normalPool && state.normalPool.length) {
          scheduleNormalCommentFlow();
        }
      } catch (_) {
      } finally {
        if (state.videoKey === videoKey) state.fetchingNormal = false;
      }
    })();
  }
  function commentOverlayHost(){
    return player() || (video() && video().parentElement) || video();
  }
  function ensureCommentOverlay(){
    var host = commentOverlayHost();
    if (!host) return null;
    var overlay = document.getElementById('__vttbCommentFlowOverlay');
    if (overlay && overlay.parentElement !== host) overlay.remove();
    if (!document.getElementById('__vttbCommentFlowStyle')) {
      var style = document.createElement('style');
      style.id = '__vttbCommentFlowStyle';
      style.textContent = '@keyframes vttbCommentFlowMove{from{transform:translateX(0)}to{transform:translateX(calc(-100vw - 100%))}}#__vttbCommentFlowOverlay{position:absolute;inset:0;z-index:2147483645;pointer-events:none;overflow:hidden}.__vttbCommentFlowItem{position:absolute;left:100%;white-space:nowrap;color:#fff;font:700 26px/1.2 sans-serif;text-shadow:2px 2px 3px #000,-1px -1px 2px #000;animation:vttbCommentFlowMove 8s linear forwards;will-change:transform}';
      (document.head || document.documentElement).appendChild(style);
    }
    if (!overlay || overlay.parentElement !== host) {
      overlay = document.createElement('div');
      overlay.id = '__vttbCommentFlowOverlay';
      host.appendChild(overlay);
    }
    try {
      if (getComputedStyle(host).position === 'static') host.style.position = 'relative';
    } catch (_) {}
    return overlay;
  }
  function spawnCommentFlow(text){
    var state = window.__vttbCommentFlow;
    var overlay = ensureCommentOverlay();
    if (!state || !overlay) return;
    text = cleanCommentText(text);
    if (!text) return;
    var settings = currentCommentSettings();
    if (!consumeCommentSlot(settings)) return false;
    var height = Math.max(1, overlay.clientHeight || 360);
    var areaTop = Math.floor(height * settings.areaTop / 100);
    var areaBottom = Math.ceil(height * settings.areaBottom / 100);
    var areaHeight = Math.max(settings.fontSize + 8, areaBottom - areaTop);
    var lanes = Math.max(1, Math.min(32, Math.floor(areaHeight / Math.max(1, settings.fontSize + 8))));
    var lane = Math.floor(Math.random() * lanes);
    state.nextLane++;
    var maxTop = Math.max(areaTop, Math.min(height - settings.fontSize - 2, areaBottom - settings.fontSize - 2));
    var top = lanes <= 1 ? areaTop : areaTop + Math.round((maxTop - areaTop) * lane / (lanes - 1));
    var item = document.createElement('div');
    item.className = '__vttbCommentFlowItem';
    item.textContent = text;
    item.style.top = Math.max(0, Math.min(height - settings.fontSize - 2, top)) + 'px';
    item.style.fontSize = settings.fontSize + 'px';
    item.style.color = settings.colorMode === 'random10' ? randomCommentColor() : '#ffffff';
    item.style.animationDuration = settings.speedSeconds + 's';
    item.addEventListener('animationend', function(){ if (item.parentElement) item.remove(); });
    overlay.appendChild(item);
    return true;
  }
  function isLiveForCommentFlow(){
    try {
      var response = window.ytInitialPlayerResponse || null;
      if (response && response.videoDetails && response.videoDetails.isLiveContent) return true;
      if (response && response.playabilityStatus && response.playabilityStatus.liveStreamability) return true;
    } catch (_) {}
    return !!document.querySelector('yt-live-chat-app, yt-live-chat-renderer, iframe[src*=""live_chat""]');
  }
  function isVideoPlayingForCommentFlow(){
    var target = video();
    if (target) return !target.paused && !target.ended;
    var p = player();
    try {
      if (p && typeof p.getPlayerState === 'function') return p.getPlayerState() === 1;
    } catch (_) {}
    return true;
  }
  function setCommentFlowAnimationPaused(paused){
    try {
      var overlay = document.getElementById('__vttbCommentFlowOverlay');
      if (!overlay) return;
      var items = overlay.querySelectorAll('.__vttbCommentFlowItem');
      for (var i = 0; i < items.length; i++) {
        items[i].style.animationPlayState = paused ? 'paused' : 'running';
      }
    } catch (_) {}
  }
  function pollCommentFlow(){
    var state = ensureCommentFlowVideoState();
    if (!state || !state.enabled) return;
    ensureCommentOverlay();
    var playing = isVideoPlayingForCommentFlow();
    setCommentFlowAnimationPaused(!playing);
    if (!playing) return;
    var live = isLiveForCommentFlow();
    if (!live) {
      addNormalPoolItems(readNormalCommentItems(80));
      if (!state.normalPool || !state.normalPool.length) {
        fetchNormalCommentsIfNeeded();
        return;
      }
      emitNormalCommentBurst(false);
      scheduleNormalCommentFlow();
      return;
    }
    var items = readLiveCommentItems(10);
    var liveLimit = currentCommentSettings().maxPerSecond;
    var liveShown = 0;
    for (var i = 0; i < items.length; i++) {
      if (liveShown >= liveLimit) break;
      var key = items[i].author + '\n' + items[i].text + '\n' + items[i].time;
      if (state.seen[key]) continue;
      state.seen[key] = true;
      if (spawnCommentFlow(items[i].text)) {
        liveShown++;
      } else {
        delete state.seen[key];
        break;
      }
    }
  }
  function emitNormalCommentBurst(force){
    var state = window.__vttbCommentFlow;
    if (!state || !state.enabled || !state.normalPool || !state.normalPool.length) return;
    var settings = currentCommentSettings();
    var perSecond = normalCommentsPerSecond();
    state.normalCarry = (state.normalCarry || 0) + perSecond;
    var count = Math.floor(state.normalCarry);
    if (force) count = Math.max(count, Math.ceil(perSecond), Math.min(settings.maxPerSecond, state.normalPool.length));
    count = Math.max(0, Math.min(settings.maxPerSecond, remainingCommentSlots(settings), count));
    state.normalCarry = Math.max(0, state.normalCarry - count);
    var burstStartLane = state.nextLane || 0;
    for (var i = 0; i < count; i++) {
      var picked = pickNormalPoolItem();
      if (picked) {
        state.nextLane = burstStartLane + i;
        spawnCommentFlow(picked.text);
      }
    }
    state.nextLane = burstStartLane + count;
  }
  function setCommentOverlay(enabled){
    var state = ensureCommentFlowVideoState();
    applyCommentFlowSettings();
    state.enabled = !!enabled;
    var overlay = ensureCommentOverlay();
    if (overlay) overlay.style.display = state.enabled ? 'block' : 'none';
    clearInterval(state.timer);
    if (state.enabled) {
      state.triedNormalFetch = false;
      state.normalCarry = 0;
      pollCommentFlow();
      state.timer = setInterval(pollCommentFlow, isLiveForCommentFlow() ? 1800 : 1000);
      return 'comment-flow-on';
    }
    return 'comment-flow-off';
  }
  function refreshCommentOverlaySettings(){
    var state = window.__vttbCommentFlow;
    applyCommentFlowSettings();
    if (state && state.enabled) {
      clearInterval(state.timer);
      state.timer = setInterval(pollCommentFlow, isLiveForCommentFlow() ? 1800 : 1000);
    }
    return 'comment-flow-settings';
  }
  function toggleCommentOverlay(){
    var state = window.__vttbCommentFlow;
    return setCommentOverlay(!(state && state.enabled));
  }
  function setQuality(value){
    var p = player();
    var ok = false;
    try { if (p && typeof p.setPlaybackQualityRange === 'function') { p.setPlaybackQualityRange(value, value); ok = true; } } catch (_) {}
    try { if (p && typeof p.setPlaybackQuality === 'function') { p.setPlaybackQuality(value); ok = true; } } catch (_) {}
    return ok ? 'ok' : 'quality-unavailable';
  }
  function enableJapaneseTranslation(){
    var p = player();
    var ok = false;
    try { if (p && typeof p.loadModule === 'function') p.loadModule('captions'); } catch (_) {}
    try {
      if (p && typeof p.getOption === 'function' && typeof p.setOption === 'function') {
        var tracks = p.getOption('captions', 'tracklist') || [];
        var jaTrack = null;
        var firstTrack = null;
        for (var i = 0; i < tracks.length; i++) {
          var track = tracks[i];
          if (!track) continue;
          if (!firstTrack) firstTrack = track;
          var languageCode = String(track.languageCode || '').toLowerCase();
          var vssId = String(track.vssId || '').toLowerCase();
          if (languageCode === 'ja' || vssId.indexOf('.ja') >= 0) { jaTrack = track; break; }
        }
        var targetTrack = jaTrack || firstTrack;
        if (targetTrack) {
          p.setOption('captions', 'track', targetTrack);
          if (!jaTrack) p.setOption('captions', 'translationLanguage', { languageCode:'ja', languageName:'Japanese' });
          ok = true;
        }
      }
    } catch (_) {}
    if (!ok) clickPlayerButton('.ytp-subtitles-button');
    return 'ok';
  }
  try {
    " + command + @"
    return 'ok';
  } catch (e) {
    return 'error: ' + (e && e.message ? e.message : e);
  }
})();";
        }
    }
}

/*
 * Builds, as one C# string, a self-invoking browser script that reads the state of a YouTube watch
 * page and returns it as a JSON string. The script asks the page's player object first and falls
 * back to the largest video element, visible page text, a meta tag and the embedded player or
 * initial data objects. It reports position, duration, paused state, volume, mute, playback rate,
 * viewer or view text, publish text, channel name, subscriber text, channel icon source and
 * quality levels. The method only returns the text and runs nothing itself.
 */
using System.Windows.Forms;

namespace VerticalTreeBrowser2 {
    sealed partial class BrowserForm : Form {
        /// <summary>
        /// Created inline once per form instance; because the field is readonly it keeps referring
        /// to this same container, though the container's panels and settings can still change.
        /// </summary>
        readonly SplitContainer split=new SplitContainer();
        /// <summary>
        /// Needs no instance state, and each call concatenates the same literal pieces, so every
        /// call returns an equal string. Inside the literal, backslashes are doubled so the script
        /// receives \s, \r?\n and \/ intact, and the attribute quotes in
        /// meta[itemprop="interactionCount"] are escaped as \". Any edit to the script must keep
        /// that escaping and the trailing "\n" on each fragment, or the regular expressions and
        /// line-based parsing in the browser will change meaning.
        /// </summary>
        static string BuildYouTubeStatusScript()
        {
            // Example traces: the duration label "1:02:03" gives ((1×60)+2)×60+3 = 3723 seconds,
            // which is used only when neither the player nor the video gives a positive duration.
            // A video volume of 0.35 reports 35, or 0 when muted. formatViewCount(1234567) gives
            // "1,234,567" plus the Japanese view suffix, and '' for zero or non-numeric input.
            // Text with ten or more single-digit lines is treated as an animated counter. For live
            // videos, the counter's digits are read left to right, one per 3-pixel column, with
            // full-width digits shifted to ASCII. Live videos never fall through to total-view
            // sources. Published text takes the first relative time, four-digit-year date or
            // publish-keyword piece.
            return
                "\n" +
                "(function(){\n" +
                "  var player = document.querySelector('#movie_player') || document.querySelector('.html5-video-player');\n" +
                "  function getVideo() {\n" +
                "    var fromPlayer = player ? player.querySelector('video') : null;\n" +
                "    if (fromPlayer) return fromPlayer;\n" +
                "    var videos = Array.prototype.slice.call(document.querySelectorAll('video'));\n" +
                "    if (!videos.length) return null;\n" +
                "    videos.sort(function(a, b) {\n" +
                "      var ar = a.getBoundingClientRect();\n" +
                "      var br = b.getBoundingClientRect();\n" +
                "      return (br.width * br.height) - (ar.width * ar.height);\n" +
                "    });\n" +
                "    return videos[0];\n" +
                "  }\n" +
                "  var video = getVideo();\n" +
                "  function finite(value, fallback) {\n" +
                "    var number = value === null ? NaN : Number(value);\n" +
                "    return isFinite(number) ? number : fallback;\n" +
                "  }\n" +
                "  function call(method) {\n" +
                "    try {\n" +
                "      if (player && typeof player[method] === 'function') return player[method]();\n" +
                "    } catch (_) {}\n" +
                "    return null;\n" +
                "  }\n" +
                "  function parseTimeText(text) {\n" +
                "    if (!text) return 0;\n" +
                "    var parts = String(text).trim().split(':').map(function(part) { return parseInt(part, 10) || 0; });\n" +
                "    var seconds = 0;\n" +
                "    for (var i = 0; i < parts.length; i++) seconds = seconds * 60 + parts[i];\n" +
                "    return seconds;\n" +
                "  }\n" +
                "  function cleanText(value) {\n" +
                "    return String(value || '').replace(/\\s+/g, ' ').trim();\n" +
                "  }\n" +
                "  function formatViewCount(value) {\n" +
                "    var number = Number(value);\n" +
                "    if (!isFinite(number) || number <= 0) return '';\n" +
                "    try {\n" +
                "      return number.toLocaleString('ja-JP') + '回視聴';\n" +
                "    } catch (_) {\n" +
                "      return String(number) + '回視聴';\n" +
                "    }\n" +
                "  }\n" +
                "  function getPlayerResponse() {\n" +
                "    try {\n" +
                "      if (window.ytInitialPlayerResponse) return window.ytInitialPlayerResponse;\n" +
                "    } catch (_) {}\n" +
                "    try {\n" +
                "      return player && typeof player.getPlayerResponse === 'function' ? player.getPlayerResponse() : null;\n" +
                "    } catch (_) {}\n" +
                "    return null;\n" +
                "  }\n" +
                "  function isLiveVideo() {\n" +
                "    var response = getPlayerResponse();\n" +
                "    try {\n" +
                "      if (response && response.videoDetails && response.videoDetails.isLiveContent) return true;\n" +
                "    } catch (_) {}\n" +
                "    try {\n" +
                "      if (response && response.playabilityStatus && response.playabilityStatus.liveStreamability) return true;\n" +
                "    } catch (_) {}\n" +
                "    try {\n" +
                "      var badge = document.querySelector('.ytp-live-badge, .ytp-live');\n" +
                "      if (badge) {\n" +
                "        var rect = badge.getBoundingClientRect();\n" +
                "        var style = getComputedStyle(badge);\n" +
                "        var badgeVisible = rect.width > 0 && rect.height > 0 && style.visibility !== 'hidden' && style.display !== 'none';\n" +
                "        var badgeText = cleanText(badge.innerText || badge.textContent || badge.getAttribute('aria-label') || '');\n" +
                "        if (badgeVisible && /ライブ|LIVE/i.test(badgeText)) return true;\n" +
                "      }\n" +
                "    } catch (_) {}\n" +
                "    return false;\n" +
                "  }\n" +
                "  function getViewerText() {\n" +
                "    var livePattern = /[0-9０-９,.，]+\\s*(?:[万億KMBkmb]\\s*)?(?:人が視聴中|視聴中)|[0-9,.]+\\s*(?:[KMBkmb]\\s*)?(?:watching|watching now)/i;\n" +
                "    var viewPattern = /[0-9０-９,.，]+\\s*(?:[万億KMBkmb]\\s*)?回視聴|[0-9,.]+\\s*(?:[KMBkmb]\\s*)?views/i;\n" +
                "    function isVisibleNode(node) {\n" +
                "      try {\n" +
                "        var rect = node.getBoundingClientRect();\n" +
                "        var style = getComputedStyle(node);\n" +
                "        return rect.width > 0 && rect.height > 0 && style.visibility !== 'hidden' && style.display !== 'none' && Number(style.opacity || 1) > 0;\n" +
                "      } catch (_) {}\n" +
                "      return false;\n" +
                "    }\n" +
                "    function matchText(value, pattern) {\n" +
                "      value = cleanText(value);\n" +
                "      var match = value ? value.match(pattern) : null;\n" +
                "      return match ? match[0] : '';\n" +
                "    }\n" +
                "    function nodeText(node) {\n" +
                "      if (!node) return '';\n" +
                "      var text = cleanText(node.innerText || node.textContent || '');\n" +
                "      if (!text && node.getAttribute) text = cleanText(node.getAttribute('aria-label') || '');\n" +
                "      return text;\n" +
                "    }\n" +
                "    function isDigitRollingText(value) {\n" +
                "      var lines = String(value || '').split(/\\r?\\n/);\n" +
                "      var digitLines = 0;\n" +
                "      for (var i = 0; i < lines.length; i++) {\n" +
                "        if (/^[0-9０-９]$/.test(cleanText(lines[i]))) digitLines++;\n" +
                "      }\n" +
                "      return digitLines >= 10;\n" +
                "    }\n" +
                "    function readVisibleRollingLiveText() {\n" +
                "      var roots = document.querySelectorAll('ytd-watch-flexy[video-id] #primary ytd-watch-info-text, ytd-watch-flexy[video-id] #primary #info-container');\n" +
                "      for (var r = 0; r < roots.length; r++) {\n" +
                "        var root = roots[r];\n" +
                "        var rawRootText = root.innerText || root.textContent || '';\n" +
                "        if (!/人が視聴中|視聴中|watching/i.test(rawRootText)) continue;\n" +
                "        if (!isVisibleNode(root) || !isDigitRollingText(rawRootText)) continue;\n" +
                "        var rootRect = root.getBoundingClientRect();\n" +
                "        var nodes = Array.prototype.slice.call(root.querySelectorAll('*'));\n" +
                "        var digits = [];\n" +
                "        for (var i = 0; i < nodes.length; i++) {\n" +
                "          var text = cleanText(nodes[i].innerText || nodes[i].textContent || '');\n" +
                "          if (!/^[0-9０-９]$/.test(text)) continue;\n" +
                "          var rect = nodes[i].getBoundingClientRect();\n" +
                "          if (rect.width <= 0 || rect.height <= 0) continue;\n" +
                "          var centerY = rect.top + rect.height / 2;\n" +
                "          if (centerY < rootRect.top - 1 || centerY > rootRect.bottom + 1) continue;\n" +
                "          digits.push({ x: rect.left, y: rect.top, value: text });\n" +
                "        }\n" +
                "        if (!digits.length) continue;\n" +
                "        digits.sort(function(a, b) { return a.x - b.x || a.y - b.y; });\n" +
                "        var picked = [];\n" +
                "        for (var d = 0; d < digits.length; d++) {\n" +
                "          if (picked.length && Math.abs(picked[picked.length - 1].x - digits[d].x) < 3) continue;\n" +
                "          picked.push(digits[d]);\n" +
                "        }\n" +
                "        var value = picked.map(function(d) { return d.value; }).join('').replace(/[０-９]/g, function(ch) { return String.fromCharCode(ch.charCodeAt(0) - 0xFEE0); });\n" +
                "        if (/^[0-9]{1,7}$/.test(value)) return value + ' 人が視聴中';\n" +
                "      }\n" +
                "      return '';\n" +
                "    }\n" +
                "    function firstCleanVisibleLiveText() {\n" +
                "      var visibleSelectors = [\n" +
                "        'ytd-watch-flexy[video-id] #primary ytd-watch-info-text',\n" +
                "        'ytd-watch-flexy[video-id] #primary #info-container',\n" +
                "        'ytd-watch-flexy[video-id] #primary yt-formatted-string#info'\n" +
                "      ];\n" +
                "      for (var s = 0; s < visibleSelectors.length; s++) {\n" +
                "        var nodes = document.querySelectorAll(visibleSelectors[s]);\n" +
                "        for (var n = 0; n < nodes.length; n++) {\n" +
                "          if (!isVisibleNode(nodes[n])) continue;\n" +
                "          var raw = nodes[n].innerText || nodes[n].textContent || '';\n" +
                "          if (isDigitRollingText(raw)) continue;\n" +
                "          var matched = matchText(raw, livePattern);\n" +
                "          if (matched) return matched;\n" +
                "        }\n" +
                "      }\n" +
                "      return '';\n" +
                "    }\n" +
                "    function firstDirectLiveText() {\n" +
                "      var directSelectors = [\n" +
                "        'ytd-watch-flexy[video-id] #primary ytd-video-view-count-renderer',\n" +
                "        'ytd-watch-flexy[video-id] #primary .view-count',\n" +
                "        'ytd-video-primary-info-renderer ytd-video-view-count-renderer',\n" +
                "        'ytd-video-primary-info-renderer .view-count'\n" +
                "      ];\n" +
                "      for (var s = 0; s < directSelectors.length; s++) {\n" +
                "        var nodes = document.querySelectorAll(directSelectors[s]);\n" +
                "        for (var n = 0; n < nodes.length; n++) {\n" +
                "          var matched = matchText(nodeText(nodes[n]), livePattern);\n" +
                "          if (matched) return matched;\n" +
                "        }\n" +
                "      }\n" +
                "      return '';\n" +
                "    }\n" +
                "    function firstCurrentVisibleViewText() {\n" +
                "      var viewSelectors = [\n" +
                "        'ytd-watch-flexy[video-id] #primary #view-count',\n" +
                "        'ytd-watch-flexy[video-id] #primary ytd-watch-info-text #view-count',\n" +
                "        'ytd-watch-flexy[video-id] #primary ytd-video-view-count-renderer',\n" +
                "        'ytd-watch-flexy[video-id] #primary .view-count'\n" +
                "      ];\n" +
                "      for (var s = 0; s < viewSelectors.length; s++) {\n" +
                "        var nodes = document.querySelectorAll(viewSelectors[s]);\n" +
                "        for (var n = 0; n < nodes.length; n++) {\n" +
                "          var ariaMatched = matchText(nodes[n].getAttribute && nodes[n].getAttribute('aria-label'), viewPattern);\n" +
                "          if (ariaMatched) return ariaMatched;\n" +
                "          var raw = nodes[n].innerText || nodes[n].textContent || '';\n" +
                "          var textMatched = matchText(raw, viewPattern);\n" +
                "          if (textMatched && !isDigitRollingText(raw)) return textMatched;\n" +
                "        }\n" +
                "      }\n" +
                "      return '';\n" +
                "    }\n" +
                "    function visibleNodeText(node) {\n" +
                "      if (!node || !isVisibleNode(node)) return '';\n" +
                "      return nodeText(node);\n" +
                "    }\n" +
                "    function mainWatchMetadata() {\n" +
                "      var flexy = document.querySelector('ytd-watch-flexy[video-id]');\n" +
                "      var candidates = [];\n" +
                "      if (flexy) {\n" +
                "        var primary = flexy.querySelector('#primary');\n" +
                "        if (primary) candidates.push(primary.querySelector('ytd-watch-metadata'));\n" +
                "        candidates.push(flexy.querySelector('ytd-watch-metadata'));\n" +
                "      }\n" +
                "      var all = document.querySelectorAll('ytd-watch-metadata');\n" +
                "      for (var i = 0; i < all.length; i++) candidates.push(all[i]);\n" +
                "      for (var c = 0; c < candidates.length; c++) {\n" +
                "        if (candidates[c] && isVisibleNode(candidates[c])) return candidates[c];\n" +
                "      }\n" +
                "      return null;\n" +
                "    }\n" +
                "    function firstMatchInRoot(root, selectors, pattern, includeRoot) {\n" +
                "      if (!root || !isVisibleNode(root)) return '';\n" +
                "      if (includeRoot !== false) {\n" +
                "        var rootMatch = matchText(nodeText(root), pattern);\n" +
                "        if (rootMatch) return rootMatch;\n" +
                "      }\n" +
                "      var seen = [];\n" +
                "      for (var s = 0; s < selectors.length; s++) {\n" +
                "        var nodes = root.querySelectorAll(selectors[s]);\n" +
                "        for (var n = 0; n < nodes.length; n++) {\n" +
                "          if (seen.indexOf(nodes[n]) >= 0 || !isVisibleNode(nodes[n])) continue;\n" +
                "          seen.push(nodes[n]);\n" +
                "          var matched = matchText(visibleNodeText(nodes[n]), pattern);\n" +
                "          if (matched) return matched;\n" +
                "          var ariaMatched = matchText(nodes[n].getAttribute && nodes[n].getAttribute('aria-label'), pattern);\n" +
                "          if (ariaMatched) return ariaMatched;\n" +
                "        }\n" +
                "      }\n" +
                "      return '';\n" +
                "    }\n" +
                "    var liveVideo = isLiveVideo();\n" +
                "    var metadata = mainWatchMetadata();\n" +
                "    var cleanVisibleLiveText = firstCleanVisibleLiveText();\n" +
                "    if (cleanVisibleLiveText) return cleanVisibleLiveText;\n" +
                "    if (liveVideo) {\n" +
                "      var rollingLiveText = readVisibleRollingLiveText();\n" +
                "      if (rollingLiveText) return rollingLiveText;\n" +
                "      var directLiveTextForLive = firstDirectLiveText();\n" +
                "      if (directLiveTextForLive) return directLiveTextForLive;\n" +
                "      return '';\n" +
                "    }\n" +
                "    var currentVisibleViewText = firstCurrentVisibleViewText();\n" +
                "    if (currentVisibleViewText) return currentVisibleViewText;\n" +
                "    var responseForViews = getPlayerResponse();\n" +
                "    try {\n" +
                "      var detailsTextFromResponse = formatViewCount(responseForViews && responseForViews.videoDetails && responseForViews.videoDetails.viewCount);\n" +
                "      if (detailsTextFromResponse) return detailsTextFromResponse;\n" +
                "    } catch (_) {}\n" +
                "    try {\n" +
                "      var microformatCountFromResponse = responseForViews && responseForViews.microformat && responseForViews.microformat.playerMicroformatRenderer && responseForViews.microformat.playerMicroformatRenderer.viewCount;\n" +
                "      var microformatTextFromResponse = formatViewCount(microformatCountFromResponse);\n" +
                "      if (microformatTextFromResponse) return microformatTextFromResponse;\n" +
                "    } catch (_) {}\n" +
                "    var directLiveText = firstDirectLiveText();\n" +
                "    if (directLiveText) return directLiveText;\n" +
                "    var liveText = firstMatchInRoot(metadata, ['ytd-video-view-count-renderer', '.view-count'], livePattern, false);\n" +
                "    if (liveText) return liveText;\n" +
                "    if (liveVideo) return '';\n" +
                "    var viewText = firstMatchInRoot(metadata, ['ytd-watch-info-text', '#info-container', '#info', 'ytd-video-view-count-renderer', '.view-count'], viewPattern);\n" +
                "    if (viewText) return viewText;\n" +
                "    var metaCount = document.querySelector('meta[itemprop=\"interactionCount\"]');\n" +
                "    if (metaCount) {\n" +
                "      var metaText = formatViewCount(metaCount.getAttribute('content'));\n" +
                "      if (metaText) return metaText;\n" +
                "    }\n" +
                "    var response = getPlayerResponse();\n" +
                "    try {\n" +
                "      var detailsText = formatViewCount(response && response.videoDetails && response.videoDetails.viewCount);\n" +
                "      if (detailsText) return detailsText;\n" +
                "    } catch (_) {}\n" +
                "    try {\n" +
                "      var microformatCount = response && response.microformat && response.microformat.playerMicroformatRenderer && response.microformat.playerMicroformatRenderer.viewCount;\n" +
                "      var microformatText = formatViewCount(microformatCount);\n" +
                "      if (microformatText) return microformatText;\n" +
                "    } catch (_) {}\n" +
                "    function textOf(value) {\n" +
                "      if (!value) return '';\n" +
                "      if (typeof value === 'string' || typeof value === 'number') return String(value);\n" +
                "      if (value.simpleText) return value.simpleText;\n" +
                "      if (value.runs && value.runs.length) return value.runs.map(function(run) { return run.text || ''; }).join('');\n" +
                "      return '';\n" +
                "    }\n" +
                "    function findViewText(root, seen) {\n" +
                "      if (!root || typeof root !== 'object') return '';\n" +
                "      seen = seen || [];\n" +
                "      if (seen.indexOf(root) >= 0) return '';\n" +
                "      seen.push(root);\n" +
                "      var ownText = textOf(root);\n" +
                "      if (viewPattern.test(ownText)) return ownText;\n" +
                "      if (root.viewCount) {\n" +
                "        var viewText = textOf(root.viewCount);\n" +
                "        if (viewPattern.test(viewText)) return viewText;\n" +
                "        var formatted = formatViewCount(viewText);\n" +
                "        if (formatted) return formatted;\n" +
                "      }\n" +
                "      if (Array.isArray(root)) {\n" +
                "        for (var a = 0; a < root.length; a++) {\n" +
                "          var arrayText = findViewText(root[a], seen);\n" +
                "          if (arrayText) return arrayText;\n" +
                "        }\n" +
                "        return '';\n" +
                "      }\n" +
                "      for (var key in root) {\n" +
                "        if (!Object.prototype.hasOwnProperty.call(root, key)) continue;\n" +
                "        var childText = findViewText(root[key], seen);\n" +
                "        if (childText) return childText;\n" +
                "      }\n" +
                "      return '';\n" +
                "    }\n" +
                "    try {\n" +
                "      var initialText = findViewText(window.ytInitialData);\n" +
                "      if (initialText) return initialText;\n" +
                "    } catch (_) {}\n" +
                "    return '';\n" +
                "  }\n" +
                "  function getPublishedText() {\n" +
                "    var selectors = [\n" +
                "      'ytd-watch-info-text',\n" +
                "      'ytd-watch-metadata #info-container',\n" +
                "      'ytd-watch-metadata #info',\n" +
                "      'ytd-video-primary-info-renderer #info',\n" +
                "      '#info-strings',\n" +
                "      '#date'\n" +
                "    ];\n" +
                "    var candidates = [];\n" +
                "    function isDigitRollingInfoText(value) {\n" +
                "      var lines = String(value || '').split(/\\r?\\n/);\n" +
                "      var digitLines = 0;\n" +
                "      for (var i = 0; i < lines.length; i++) {\n" +
                "        if (/^[0-9０-９]$/.test(cleanText(lines[i]))) digitLines++;\n" +
                "      }\n" +
                "      return digitLines >= 10;\n" +
                "    }\n" +
                "    function addCandidate(value) {\n" +
                "      if (isDigitRollingInfoText(value)) return;\n" +
                "      value = cleanText(value);\n" +
                "      if (!value) return;\n" +
                "      var pieces = value.split(/[•・]/);\n" +
                "      for (var i = 0; i < pieces.length; i++) {\n" +
                "        var part = cleanText(pieces[i])\n" +
                "          .replace(/[0-9０-９,.，]+\\s*(人が視聴中|視聴中|回視聴)/g, '')\n" +
                "          .replace(/\\b[0-9,.]+\\s*(watching|views)\\b/ig, '')\n" +
                "          .trim();\n" +
                "        if (!part) continue;\n" +
                "        var relative = part.match(/[0-9０-９]+\\s*(?:秒|分|時間|日|週間|か月|ヶ月|年)\\s*前|[0-9]+\\s*(?:seconds?|minutes?|hours?|days?|weeks?|months?|years?)\\s*ago/i);\n" +
                "        if (relative) {\n" +
                "          candidates.push(relative[0]);\n" +
                "          continue;\n" +
                "        }\n" +
                "        var absolute = part.match(/[0-9]{4}[\\/.-][0-9]{1,2}[\\/.-][0-9]{1,2}/);\n" +
                "        if (absolute) {\n" +
                "          candidates.push(absolute[0]);\n" +
                "          continue;\n" +
                "        }\n" +
                "        if (/(配信|公開|プレミア公開|ライブ|streamed|premiered|published)/i.test(part)) {\n" +
                "          candidates.push(part);\n" +
                "        }\n" +
                "      }\n" +
                "    }\n" +
                "    for (var s = 0; s < selectors.length; s++) {\n" +
                "      var nodes = document.querySelectorAll(selectors[s]);\n" +
                "      for (var n = 0; n < nodes.length; n++) {\n" +
                "        addCandidate(nodes[n].getAttribute && nodes[n].getAttribute('aria-label'));\n" +
                "        var lines = String(nodes[n].innerText || nodes[n].textContent || '').split(/\\r?\\n/);\n" +
                "        for (var l = 0; l < lines.length; l++) {\n" +
                "          addCandidate(lines[l]);\n" +
                "        }\n" +
                "      }\n" +
                "    }\n" +
                "    return candidates.length ? candidates[0] : '';\n" +
                "  }\n" +
                "  function firstText(selectors) {\n" +
                "    for (var i = 0; i < selectors.length; i++) {\n" +
                "      var nodes = document.querySelectorAll(selectors[i]);\n" +
                "      for (var n = 0; n < nodes.length; n++) {\n" +
                "        var text = cleanText(nodes[n].innerText || nodes[n].textContent || nodes[n].getAttribute('aria-label') || '');\n" +
                "        if (text) return text;\n" +
                "      }\n" +
                "    }\n" +
                "    return '';\n" +
                "  }\n" +
                "  function firstImage(selectors) {\n" +
                "    for (var i = 0; i < selectors.length; i++) {\n" +
                "      var nodes = document.querySelectorAll(selectors[i]);\n" +
                "      for (var n = 0; n < nodes.length; n++) {\n" +
                "        var src = nodes[n].currentSrc || nodes[n].src || nodes[n].getAttribute('src') || '';\n" +
                "        if (src) return src;\n" +
                "      }\n" +
                "    }\n" +
                "    return '';\n" +
                "  }\n" +
                "  var result = { found: !!video || !!player, url: location.href, title: document.title };\n" +
                "  var playerState = call('getPlayerState');\n" +
                "  var playerCurrent = call('getCurrentTime');\n" +
                "  var playerDuration = call('getDuration');\n" +
                "  var playerVolume = call('getVolume');\n" +
                "  var playerMuted = call('isMuted');\n" +
                "  var playerRate = call('getPlaybackRate');\n" +
                "  var durationText = document.querySelector('.ytp-time-duration');\n" +
                "  result.current = finite(playerCurrent, video ? finite(video.currentTime, 0) : 0);\n" +
                "  result.duration = finite(playerDuration, video ? finite(video.duration, 0) : 0);\n" +
                "  if ((!result.duration || result.duration <= 0) && durationText) {\n" +
                "    result.duration = parseTimeText(durationText.textContent);\n" +
                "  }\n" +
                "  if (typeof playerState === 'number') {\n" +
                "    result.paused = playerState !== 1;\n" +
                "  } else {\n" +
                "    result.paused = video ? !!video.paused : true;\n" +
                "  }\n" +
                "  result.volume = Math.round(finite(playerVolume, video ? ((video.muted ? 0 : video.volume) * 100) : 0));\n" +
                "  result.muted = typeof playerMuted === 'boolean' ? playerMuted : (video ? !!video.muted : false);\n" +
                "  result.rate = finite(playerRate, video ? finite(video.playbackRate, 1) : 1);\n" +
                "  result.viewerText = getViewerText();\n" +
                "  result.publishedText = getPublishedText();\n" +
                "  result.channelName = firstText(['#owner #channel-name #text', 'ytd-watch-metadata ytd-channel-name #text', '#upload-info #channel-name #text', 'ytd-video-owner-renderer ytd-channel-name #text']);\n" +
                "  result.subscriberText = firstText(['#owner-sub-count', '#owner #owner-sub-count', '#upload-info #owner-sub-count', 'yt-formatted-string#owner-sub-count']);\n" +
                "  result.channelIconUrl = firstImage(['#owner #avatar img', 'ytd-video-owner-renderer #avatar img', '#upload-info #avatar img', 'ytd-channel-name img']);\n" +
                "  if (video) {\n" +
                "    result.found = true;\n" +
                "  }\n" +
                "  result.qualities = [];\n" +
                "  try {\n" +
                "    if (player && typeof player.getAvailableQualityLevels === 'function') {\n" +
                "      result.qualities = player.getAvailableQualityLevels() || [];\n" +
                "    }\n" +
                "  } catch (_) {}\n" +
                "  try {\n" +
                "    if (player && typeof player.getPlaybackQuality === 'function') {\n" +
                "      result.quality = player.getPlaybackQuality() || '';\n" +
                "    }\n" +
                "  } catch (_) {}\n" +
                "  return JSON.stringify(result);\n" +
                "})();";
        }
    }
}

// Vital Signs HUD overlay. The plug-in evals this whole text in the HUD frame (CoreUI1), and again
// after a reload or whenever it finds window.__slvitals missing, so nothing is kept in variables
// between copies: every element it adds carries the class slv-el and is looked up again by class.
// It only adds to the game's elements; the game keeps updating its own bars, buffs and texts.
(function () {
  'use strict';
  var STATS = ['Satiety', 'Morale', 'Stamina', 'Life'];
  var TEXT = {
    en: {
      stats: STATS, fit: 'Fitness', wellFed: 'Well Fed', over: 'Overweight',
      gain: 'Gain', loss: 'Loss', ngain: 'Natural gain', nloss: 'Natural loss',
      coming: 'Losses to come', src: 'Gain sources', food: 'Food modifiers',
      left: 'Time left', layers: 'Layers', tick: 'Tick every', supBy: 'Suppressed by ',
      sup: 'Suppressed', cures: 'Cured by', sups: 'Suppressed by items', held: 'held',
      e: '{s} every tick', s: '{s} at start', n: '{s} at end', m: 'Max {s}', g: '{s} gain',
      l: '{s} loss', v: 'Speed', f: '{f} satiety', o: '{f} morale'
    },
    zh: {
      stats: ['饱腹', '心情', '体力', '生命'], fit: '健康', wellFed: '饱腹富余', over: '超重',
      gain: '增益', loss: '消耗', ngain: '自然恢复', nloss: '自然消耗',
      coming: '即将损失', src: '增益来源', food: '食物加成',
      left: '剩余时间', layers: '层数', tick: '每跳间隔', supBy: '被压制：',
      sup: '已被压制', cures: '可治愈物品', sups: '可压制物品', held: '持有',
      e: '{s}每跳', s: '{s}开始时', n: '{s}结束时', m: '{s}上限', g: '{s}增益',
      l: '{s}消耗', v: '速度', f: '{f}饱腹', o: '{f}心情'
    }
  };

  var BASE =
    '.slv-el{box-sizing:border-box;pointer-events:none}' +
    '.slv-rate{position:absolute;left:50%;top:3px;transform:translateX(-50%);font-size:11px;' +
    'color:#cfe3ff;white-space:nowrap}' +
    '.slv-coming{position:absolute;top:0;bottom:0;background:repeating-linear-gradient(135deg,' +
    'rgba(210,70,60,.8) 0 3px,rgba(120,30,30,.8) 3px 6px)}' +
    '.slv-fed{position:absolute;top:-3px;bottom:-3px;width:2px;margin-left:-1px;background:#f2c94c}' +
    '.slv-fedtag{position:absolute;right:0;bottom:100%;margin-bottom:1px;font-size:11px;' +
    'line-height:1;color:#f2c94c;white-space:nowrap}' +
    '.slv-stripe{position:absolute;left:0;bottom:-6px;height:3px;background:#55c35a}' +
    '.slv-stripe.slv-late{background:#f0a030}' +
    '.slv-tip{display:none;position:absolute;left:0;width:250px;padding:6px;z-index:6;' +
    'background:#111;border:1px solid #8a9a8a;color:#eee;font-size:12px;line-height:1.35;' +
    'text-align:left;white-space:normal}' +
    '.stat-bar>.slv-tip{bottom:22px}.buff>.slv-tip{bottom:46px;width:230px}' +
    '.slv-tipon:hover>.game-tip{display:none!important}.slv-tipon:hover>.slv-tip{display:block}' +
    '.slv-row{display:flex;justify-content:space-between;gap:8px}' +
    '.slv-head{margin-top:4px;color:#9cc4e4}.slv-good{color:#8fdc8f}.slv-bad{color:#ff9a8a}' +
    '.slv-none{color:#888}' +
    '.slv-game{margin-top:5px;padding-top:4px;border-top:1px solid #555;color:#bbb}' +
    '.slv-weight{display:block;font-size:10px;margin-top:2px}' +
    '.slv-wbar{display:block;position:relative;height:3px;margin-top:2px;background:#222}' +
    '.slv-wfill{position:absolute;left:0;top:0;bottom:0;background:#8fc98f}' +
    '.slv-wfill.slv-over{background:#e0604f}' +
    '.slv-wmark{position:absolute;top:-2px;bottom:-2px;width:2px;background:#ff5040}' +
    '.slv-fit{position:relative;height:18px;margin-top:6px;background:#1d231e;border:1px solid #556}' +
    '.slv-ffill{position:absolute;left:0;top:0;bottom:0;background:#5a8fb0}' +
    '.slv-flabel{position:absolute;left:6px;top:1px}.slv-fvalue{position:absolute;right:6px;top:1px}';

  function q(sel, root) { return (root || document).querySelector(sel); }
  function qa(sel, root) { return Array.prototype.slice.call((root || document).querySelectorAll(sel)); }

  // Our child of a game element: made once, found again on every redraw, so nothing stacks.
  // `after` puts it just behind that element, under the game's own texts.
  function kid(parent, cls, tag, after) {
    var el = q(':scope > .' + cls, parent);
    if (!el) {
      el = document.createElement(tag || 'div');
      el.className = 'slv-el ' + cls;
      parent.insertBefore(el, after ? after.nextSibling : null);
    }
    return el;
  }
  function drop(parent, cls) { qa(':scope > .' + cls, parent).forEach(function (el) { el.remove(); }); }
  // Rewriting unchanged HTML would restart hover and selection for nothing.
  function html(el, text) { if (el.__slv !== text) { el.innerHTML = text; el.__slv = text; } }
  function esc(s) {
    return String(s == null ? '' : s).replace(/[&<>"]/g, function (c) {
      return { '&': '&amp;', '<': '&lt;', '>': '&gt;', '"': '&quot;' }[c];
    });
  }
  function clamp(p) { return Math.max(0, Math.min(100, p)); }
  function size(v) { return typeof v === 'number' && v > 0 ? v : 1; }
  function pct(r) { var p = Math.round((+r || 0) * 1000) / 10; return (p > 0 ? '+' : '') + p + '%'; }
  function num(v) { var n = Math.round((+v || 0) * 10) / 10; return (n > 0 ? '+' : '') + n; }
  // Game seconds as h:mm:ss.
  function clock(s) {
    s = Math.max(0, Math.round(s));
    var m = Math.floor(s / 60) % 60, x = s % 60;
    return Math.floor(s / 3600) + ':' + (m < 10 ? '0' : '') + m + ':' + (x < 10 ? '0' : '') + x;
  }
  function row(label, value, cls) {
    return '<div class="slv-row' + (cls ? ' ' + cls : '') + '"><span>' + esc(label) +
      '</span><span>' + esc(value) + '</span></div>';
  }
  function head(text) { return '<div class="slv-head">' + esc(text) + '</div>'; }

  // Takes away everything drawn, leaving the page as the game drew it.
  function clear() {
    qa('.slv-el').forEach(function (el) { el.remove(); });
    qa('.slv-tipon').forEach(function (el) { el.classList.remove('slv-tipon'); });
    var st = document.getElementById('slv-style');
    if (st) st.remove();
  }

  // One style element; the sizes change with the settings, so its text is rebuilt each time.
  function style(d) {
    var st = document.getElementById('slv-style');
    if (!st) {
      st = document.createElement('style');
      st.id = 'slv-style';
      (document.head || document.documentElement).appendChild(st);
    }
    var z = size(d.zoom), bz = size(d.buffZoom), tz = size(d.tipZoom);
    // Bar tooltips sit inside the scaled bars, so their own scale undoes the bars' one.
    var css = BASE +
      '#stats{transform:scale(' + z + ');transform-origin:0 100%}' +
      '#buffs{transform:scale(' + bz + ');transform-origin:0 100%}' +
      '.stat-bar>.slv-tip{transform:scale(' + tz / z + ');transform-origin:0 100%}' +
      // The row under the pointer goes on top, so its tooltip is not hidden by the other row.
      '#stats:hover,#buffs:hover{z-index:7}';
    if (st.textContent !== css) st.textContent = css;
  }

  // The hover box: the game's own text goes at the bottom, and the game's box is hidden by CSS
  // while ours shows.
  function tip(el, rows, c) {
    var game = q(':scope > .game-tip', el), text = game ? game.textContent.trim() : '';
    if (c.opt[3] && text) rows.push('<div class="slv-game">' + esc(text) + '</div>');
    html(kid(el, 'slv-tip'), rows.join(''));
    el.classList.add('slv-tipon');
  }
  function untip(el) { drop(el, 'slv-tip'); el.classList.remove('slv-tipon'); }

  function buffName(d, id) { var i = d.info && d.info[id]; return i ? i[0] : '#' + id; }
  function foodName(d, tier) { return (d.foods && d.foods[tier - 1]) || '#' + tier; }

  // Well Fed: +60 per game hour from `from` until the earlier of `until` and now, capped at max.
  // An `until` below zero is read as open.
  function fedAmount(wf, now) {
    var end = wf[1] >= 0 ? Math.min(wf[1], now) : now;
    var amount = Math.max(0, (end - wf[0]) / 3600 * 60);
    return wf[2] > 0 ? Math.min(wf[2], amount) : amount;
  }

  // The filled share of a bar in percent, read off the game's fill each redraw.
  function fillPct(bar, fill) {
    if (!fill) return 0;
    if (/%$/.test(fill.style.width)) return clamp(parseFloat(fill.style.width) || 0);
    return bar.clientWidth ? clamp(fill.offsetWidth / bar.clientWidth * 100) : 0;
  }

  function drawBar(bar, i, c) {
    var d = c.d, T = c.T, st = (d.stats && d.stats[i]) || [0, 0, 0, 0];
    var fill = q(':scope > .fill', bar), max = d.max && d.max[i];
    kid(bar, 'slv-rate', 'span').textContent = pct(st[0]) + ' / ' + pct(st[1]);

    // Losses still to come, shaded from the right end of the filled part.
    var list = (d.coming && d.coming[i]) || [];
    var sum = list.reduce(function (a, l) { return a + (+l[1] || 0); }, 0);
    if (max > 0 && sum > 0) {
      var f = fillPct(bar, fill), w = Math.min(f, sum / max * 100);
      var shade = kid(bar, 'slv-coming', 'div', fill);
      shade.style.left = (f - w) + '%';
      shade.style.width = w + '%';
    } else drop(bar, 'slv-coming');

    var wf = i === 0 && d.wellFed, fedName = (d.names && d.names.wellFed) || T.wellFed, fed = 0;
    if (wf) {
      fed = fedAmount(wf, c.now);
      kid(bar, 'slv-fedtag').textContent = fedName + ' ' + Math.round(fed);
      if (max > 0) kid(bar, 'slv-fed', 'div', fill).style.left = clamp(fed / max * 100) + '%';
      else drop(bar, 'slv-fed');
    } else { drop(bar, 'slv-fedtag'); drop(bar, 'slv-fed'); }

    if (!c.opt[2]) { untip(bar); return; }
    var rows = ['<b>' + esc(T.stats[i]) + '</b>', row(T.gain, pct(st[0])), row(T.loss, pct(st[1])),
      row(T.ngain, pct(st[2])), row(T.nloss, pct(st[3]))];
    if (wf) rows.push(row(fedName, Math.round(fed) + (wf[2] > 0 ? ' / ' + wf[2] : '')));
    if (sum > 0) {
      rows.push(head(T.coming + ' ' + num(-sum)));
      list.forEach(function (l) {
        rows.push(row(buffName(d, l[0]), num(-l[1]) + ' · ' + clock(l[2] - c.now), 'slv-bad'));
      });
    }
    var src = d.src && d.src[i];
    if (src && src.length) {
      rows.push(head(T.src));
      src.forEach(function (s) { rows.push(row(s[0], pct(s[1]))); });
    }
    var food = (d.food || []).filter(function (m) { return m[0] === i; });
    if (food.length) {
      rows.push(head(T.food));
      food.forEach(function (m) { rows.push(row(foodName(d, m[1]), pct(m[2]))); });
    }
    tip(bar, rows, c);
  }

  // Fitness goes just under the Life bar, unless another mod already draws one.
  function drawFitness(c) {
    var life = q('.stat-bar[data-stat="Life"]'), f = c.d.fit, bar = q('.slv-fit');
    if (!life || !f || f[2] === 1) { qa('.slv-fit').forEach(function (el) { el.remove(); }); return; }
    if (!bar) { bar = document.createElement('div'); bar.className = 'slv-el slv-fit'; }
    if (life.nextElementSibling !== bar) life.parentNode.insertBefore(bar, life.nextSibling);
    html(bar, '<div class="slv-el slv-ffill" style="width:' + (f[1] > 0 ? clamp(f[0] / f[1] * 100) : 0) +
      '%"></div><span class="slv-el slv-flabel">' + esc(c.T.fit) + '</span><span class="slv-el slv-fvalue">' +
      esc(Math.round(f[0]) + '/' + Math.round(f[1])) + '</span>');
  }

  function effect(fx, c) {
    var T = c.T, k = fx[0], label = (T[k] || k).replace('{s}', T.stats[fx[1]] || '').replace('{f}', foodName(c.d, fx[1]));
    // Every, Start, End and Max are amounts; the rest are ratios. More loss is the bad way.
    var bad = (fx[2] < 0) !== (k === 'l');
    return row(label, 'esnm'.indexOf(k) >= 0 ? num(fx[2]) : pct(fx[2]), bad ? 'slv-bad' : 'slv-good');
  }

  function itemRows(title, ids, c) {
    if (!ids || !ids.length) return [];
    return [head(title)].concat(ids.map(function (id) {
      var it = (c.d.items && c.d.items[id]) || ['#' + id, '', 0];
      return row(it[0], c.T.held + ' ' + (it[2] || 0), it[2] > 0 ? '' : 'slv-none');
    }));
  }

  function drawBuff(el, c) {
    var d = c.d, T = c.T, id = el.getAttribute('data-buff-id');
    var b = (d.buffs || []).filter(function (x) { return String(x[0]) === id; })[0];
    var timed = b && b[2] > 0 && b[1] > c.now;
    if (timed && c.opt[1]) {
      var left = Math.max(0, Math.min(1, (b[1] - c.now) / b[2])), s = kid(el, 'slv-stripe');
      s.style.width = left * 100 + '%';
      s.classList.toggle('slv-late', left <= 0.15);
    } else drop(el, 'slv-stripe');

    if (!c.opt[2] || !b) { untip(el); return; }
    var info = d.info && d.info[id], rows = [];
    if (info) {
      rows.push('<b class="' + (info[1] ? 'slv-good' : 'slv-bad') + '">' + esc(info[0]) + '</b>');
      (info[3] || []).forEach(function (fx) { rows.push(effect(fx, c)); });
      if (info[2] > 0 && (info[3] || []).some(function (fx) { return fx[0] === 'e'; })) {
        rows.push(row(T.tick, clock(info[2] * 3600)));
      }
    }
    if (timed) rows.push(row(T.left, clock(b[1] - c.now)));
    if (b[3] > 1) rows.push(row(T.layers, '×' + b[3]));
    if (b[4]) rows.push('<div class="slv-bad">' + esc(d.by ? T.supBy + d.by : T.sup) + '</div>');
    if (info && c.opt[4]) rows = rows.concat(itemRows(T.cures, info[4], c), itemRows(T.sups, info[5], c));
    // With nothing of ours to say, the game's own tooltip stays as it is.
    if (rows.length) tip(el, rows, c); else untip(el);
  }

  // Carried weight on the Inventory button, with a bar marked where overweight starts.
  function drawWeight(c) {
    var btn = document.getElementById('inventory-button'), w = c.d.weight;
    if (!btn) return;
    if (!c.opt[0] || !w) { drop(btn, 'slv-weight'); return; }
    var top = Math.max(w[0], w[1], w[2], 1), over = w[2] > 0 && w[0] >= w[2];
    var box = kid(btn, 'slv-weight', 'span');
    html(box, esc(w[0] + '/' + w[1]) + '<span class="slv-el slv-wbar"><span class="slv-el slv-wfill' +
      (over ? ' slv-over' : '') + '" style="width:' + clamp(w[0] / top * 100) + '%"></span>' +
      (w[2] > 0 ? '<span class="slv-el slv-wmark" style="left:' + clamp(w[2] / top * 100) + '%"></span>' : '') +
      '</span>');
    box.title = ((c.d.names && c.d.names.overweight) || c.T.over) + ': ' + w[2];
  }

  // The data last drawn, for apply(now) to redraw at a new time; every install brings its own.
  var last = null;

  function apply(now, data) {
    if (data === undefined) data = last;
    last = data || null;
    if (!data) { clear(); return 'noplayer'; }
    var c = { d: data, now: +now || 0, T: data.zh ? TEXT.zh : TEXT.en, opt: data.opt || [] };
    style(data);
    STATS.forEach(function (key, i) {
      var bar = q('.stat-bar[data-stat="' + key + '"]');
      if (bar) drawBar(bar, i, c);
    });
    drawFitness(c);
    qa('.buff[data-buff-id]').forEach(function (el) { drawBuff(el, c); });
    drawWeight(c);
    return q('.stat-bar') ? 'ok' : 'nobar';
  }

  window.__slvitals = { apply: apply };
})();

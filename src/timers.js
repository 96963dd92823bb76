// Timers tab: lets the player scale how long buffs last. The plug-in runs this whole text in the
// top page, and runs it again whenever window.__slvtimers is missing (after a reload, say), so
// everything it adds is looked up by id and replaced rather than added twice.
(() => {
  'use strict';
  const PREFIX = 'slmod|vitalsigns|timers|';
  const BUTTON = 'slv-timers-button', PANEL = 'slv-timers-panel', STYLE = 'slv-timers-style';
  const zh = /^zh/i.test(navigator.language || '');
  const t = (en, cn) => (zh ? cn : en);
  // Same order as Plugin.Categories: a buff's "cat" is an index into this list.
  const CATS = [
    ['Calm', '平静'], ['Food and Sickness', '饮食与疾病'], ['Mood', '心态'],
    ['Energy and Sleep', '精力与睡眠'], ['Exercise and Weather', '运动与天气'],
    ['Health and Injury', '健康与伤病'], ['Exploration', '探索'],
  ];
  const $ = (id) => document.getElementById(id);
  const post = (verb) => { if (window.vuplex) window.vuplex.postMessage(PREFIX + verb); };

  // Text always goes in as text, never as HTML, since names and notes come from game data.
  const el = (tag, props, ...kids) => {
    const e = Object.assign(document.createElement(tag), props);
    for (const k of kids) if (k != null) e.append(k);
    return e;
  };
  // 0 (no value) is shown as an empty box, so "empty" and "0" read the same way.
  const box = (id, value, min, max) =>
    el('input', { id, type: 'number', step: '0.1', min: String(min), max: String(max), value: value > 0 ? String(value) : '' });
  const show = (n) => String(+Number(n).toFixed(3));
  const hms = (s) => {
    if (!isFinite(s) || s < 0) return '—';
    s = Math.round(s);
    const p = (n) => String(n).padStart(2, '0');
    return Math.floor(s / 3600) + ':' + p(Math.floor(s / 60) % 60) + ':' + p(s % 60);
  };
  // Empty or unreadable boxes get a fallback, since JSON has no NaN and the plug-in refuses a
  // save with anything but numbers.
  const read = (input, fallback) => {
    const v = parseFloat(input.value);
    return isFinite(v) ? v : fallback;
  };

  const css = `
#${PANEL}{position:fixed;top:44px;right:8px;z-index:2147483000;box-sizing:border-box;
 width:min(960px,calc(100vw - 16px));max-height:calc(100vh - 56px);overflow:auto;padding:10px 14px;
 background:rgba(18,22,20,.97);color:#e8e8e8;border:1px solid #6b7d6e;border-radius:6px;
 font:13px/1.4 sans-serif;text-align:left}
#${PANEL} h3{margin:0 0 6px;font-size:15px;display:flex;justify-content:space-between}
#${PANEL} button{background:#3d4b40;color:#eee;border:1px solid #6b7d6e;padding:3px 12px;cursor:pointer}
#${PANEL} input{width:72px;background:#0e110f;color:#eee;border:1px solid #667}
#${PANEL} table{border-collapse:collapse;width:100%;margin-top:8px}
#${PANEL} th,#${PANEL} td{padding:3px 6px;border-bottom:1px solid #343d37;vertical-align:top}
#${PANEL} th{position:sticky;top:-10px;background:#1d2420}
#${PANEL} .slv-grid{display:grid;grid-template-columns:repeat(auto-fill,minmax(215px,1fr));gap:4px 12px;margin:4px 0}
#${PANEL} label{display:flex;justify-content:space-between;align-items:center;gap:6px}
#${PANEL} .slv-dim{color:#9aa39c;font-size:12px}
#${PANEL} .slv-good{color:#9be39b}
#${PANEL} .slv-bad{color:#ff9a8a}
#${PANEL} #slv-timers-problems{color:#ffcf70;margin:6px 0;padding-left:18px}
#${PANEL} .slv-foot{position:sticky;bottom:-10px;background:#121614;padding:6px 0;display:flex;gap:12px;align-items:center}
.slv-timers-float{position:fixed;top:8px;right:8px;z-index:2147483001}`;

  // Old elements are dropped so a second run shows this run's code, not the last one's.
  for (const id of [BUTTON, PANEL, STYLE]) { const old = $(id); if (old) old.remove(); }

  const style = el('style', { id: STYLE, textContent: css });
  const button = el('button', { id: BUTTON, type: 'button', textContent: t('Timers', '计时') });
  const close = el('button', { type: 'button', textContent: '×', title: t('Close', '关闭') });
  const body = el('div', { id: 'slv-timers-body', textContent: t('Loading…', '加载中…') });
  const save = el('button', { id: 'slv-timers-save', type: 'button', disabled: true, textContent: t('Save', '保存') });
  const note = el('span', { id: 'slv-timers-note' });
  const panel = el('div', { id: PANEL, hidden: true },
    el('h3', {}, t('Timers: how long buffs last', '计时：状态持续多久'), close),
    el('div', { className: 'slv-dim' }, t(
      'Multipliers of buff durations: 2 lasts twice as long. An empty box uses the one above it.',
      '状态持续时间的倍数：2 为两倍时长。留空则使用上一级的倍数。')),
    body,
    el('div', { className: 'slv-foot' }, save, note));

  const toggle = (open) => {
    panel.hidden = !open;
    // Asked for on every opening, so the list follows the game's current state.
    if (open) post('load');
  };
  button.onclick = () => toggle(panel.hidden);
  close.onclick = () => toggle(false);

  // The tab goes with the game's own tabs when they are there, else it floats at the top.
  const mount = () => {
    document.head.append(style);
    document.body.append(panel);
    const tabs = $('tabs');
    if (tabs) tabs.append(button);
    else document.body.prepend(button);
    button.classList.toggle('slv-timers-float', !tabs);
  };

  const data = (d) => {
    save.disabled = false;
    const cats = d.categories || [];
    // An empty list when there are none, since replaceChildren would show a null as text.
    const problems = el('ul', { id: 'slv-timers-problems' }, ...(d.problems || []).map((p) => el('li', { textContent: p })));
    const globals = el('div', { className: 'slv-grid' },
      el('label', {}, t('Global Good', '全局增益'), box('slv-timers-good', d.good, d.min, d.max)),
      el('label', {}, t('Global Bad', '全局减益'), box('slv-timers-bad', d.bad, d.min, d.max)));
    const catGrid = el('div', { className: 'slv-grid' }, ...CATS.map((c, i) => {
      const input = box('slv-timers-cat-' + i, cats[i], 0, d.max);
      input.placeholder = t('global', '全局');
      input.setAttribute('data-cat', String(i));
      return el('label', { title: t(c[1], c[0]) }, t(c[0], c[1]), input);
    }));

    const rows = (d.buffs || []).map((b) => {
      const name = (zh ? b.nameZh || b.nameEn : b.nameEn || b.nameZh) || '';
      const other = zh ? b.nameEn : b.nameZh;
      const desc = zh ? b.descZh || b.descEn : b.descEn || b.descZh;
      const cat = CATS[b.cat] ? t(CATS[b.cat][0], CATS[b.cat][1]) : '—';
      const from = b.from === 'category' ? cat : b.from === 'buff' ? t('own', '自身')
        : b.good ? t('global good', '全局增益') : t('global bad', '全局减益');
      const own = box('slv-timers-own-' + b.id, b.own, 0, d.max);
      own.className = 'slv-own';
      own.setAttribute('data-buff-id', String(b.id));
      return el('tr', {},
        el('td', {},
          el('div', { title: other && other !== name ? other : '' }, name,
            el('span', { className: 'slv-dim', textContent: (name ? ' #' : '#') + b.id })),
          desc ? el('div', { className: 'slv-dim', textContent: desc }) : null),
        el('td', { className: b.good ? 'slv-good' : 'slv-bad' }, (b.good ? t('Good', '增益') : t('Bad', '减益')) + ' · ' + cat),
        el('td', {}, hms(b.seconds)),
        el('td', {}, d.timeScale > 0 ? hms(b.seconds / d.timeScale) : '—'),
        el('td', {}, '×' + show(b.mult) + ' ', el('span', { className: 'slv-dim', textContent: '(' + from + ')' })),
        el('td', {}, own));
    });
    const head = el('tr', {}, ...[
      t('Buff', '状态'), t('Kind', '类型'), t('Game time', '游戏时间'), t('Real time', '现实时间'),
      t('In force', '当前倍数'), t('Own', '自身倍数')].map((h) => el('th', { textContent: h })));

    body.replaceChildren(
      el('b', {}, t('Global', '全局')), globals,
      el('b', {}, t('Categories (empty: use the global one)', '分类（留空：使用全局倍数）')), catGrid,
      problems,
      rows.length ? el('table', { id: 'slv-timers-buffs' }, el('thead', {}, head), el('tbody', {}, ...rows))
        : el('p', { className: 'slv-dim', textContent: t('No buff list from the game yet.', '暂未取得游戏的状态列表。') }));
  };

  save.onclick = () => {
    const buffs = {};
    // Only buffs given a multiplier of their own are sent; 0 or empty means "none".
    for (const input of body.querySelectorAll('input.slv-own')) {
      const v = read(input, 0);
      if (v > 0) buffs[input.getAttribute('data-buff-id')] = v;
    }
    const json = JSON.stringify({
      // An empty global box means the game's own time.
      good: read($('slv-timers-good'), 1),
      bad: read($('slv-timers-bad'), 1),
      categories: CATS.map((c, i) => read($('slv-timers-cat-' + i), 0)),
      buffs,
    });
    note.textContent = t('Saving…', '保存中…');
    post('save|' + json);
  };

  const saved = (ok, message) => {
    note.textContent = ok ? t('Saved', '已保存') + (message ? ': ' + message : '') : t('Not saved: ', '未保存：') + message;
    note.className = ok ? 'slv-good' : 'slv-bad';
  };

  const api = { data, saved };
  window.__slvtimers = api;
  mount();
})();

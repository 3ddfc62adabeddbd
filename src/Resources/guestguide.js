// The guide's behaviour in the browser: copy buttons and the category chips of a places list.
(function () {
  // <button data-gg-copy="value" data-gg-done="Copied"><i></i> <span>Copy</span></button>:
  // copies the value and shows the "done" text on the button for a moment.
  document.querySelectorAll('[data-gg-copy]').forEach(function (btn) {
    btn.addEventListener('click', function () {
      var value = btn.getAttribute('data-gg-copy') || '';
      var done = function () {
        var label = btn.querySelector('span');
        if (!label) return;
        var before = label.textContent;
        label.textContent = btn.getAttribute('data-gg-done') || before;
        btn.classList.add('is-done');
        setTimeout(function () { label.textContent = before; btn.classList.remove('is-done'); }, 2000);
      };
      if (navigator.clipboard && window.isSecureContext) {
        navigator.clipboard.writeText(value).then(done, function () { fallback(value) && done(); });
      } else if (fallback(value)) {
        done();
      }
    });
  });

  // Outside a secure context the clipboard API is missing: a hidden text area does the copy.
  function fallback(value) {
    var area = document.createElement('textarea');
    area.value = value;
    area.setAttribute('readonly', '');
    area.style.position = 'fixed';
    area.style.opacity = '0';
    document.body.appendChild(area);
    area.select();
    var ok = false;
    try { ok = document.execCommand('copy'); } catch (e) { ok = false; }
    document.body.removeChild(area);
    return ok;
  }

  // <div data-gg-filter><button class="gg-chip" data-cat="">All</button>...</div> followed by
  // <div class="gg-places"><article class="gg-place" data-cat="...">: a chip shows only the places
  // of its category, the empty one all of them.
  document.querySelectorAll('[data-gg-filter]').forEach(function (bar) {
    var list = bar.nextElementSibling;
    bar.querySelectorAll('.gg-chip').forEach(function (chip) {
      chip.addEventListener('click', function () {
        var cat = chip.getAttribute('data-cat') || '';
        bar.querySelectorAll('.gg-chip').forEach(function (c) {
          c.classList.toggle('is-on', c === chip);
          c.setAttribute('aria-pressed', c === chip ? 'true' : 'false');
        });
        if (!list) return;
        list.querySelectorAll('.gg-place').forEach(function (place) {
          place.hidden = cat !== '' && place.getAttribute('data-cat') !== cat;
        });
      });
    });
  });
})();

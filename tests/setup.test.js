const test = require('node:test');
const assert = require('node:assert');
const { spawnSync } = require('node:child_process');
const fs = require('node:fs');
const os = require('node:os');
const path = require('node:path');

test('silent setup replaces the page, shows nothing and exits 1 without COM', () => {
  const home = fs.mkdtempSync(path.join(os.tmpdir(), 'bravevia-'));
  const page = path.join(home, '.local/share/BraveviaDesktop/desktop.html');
  fs.mkdirSync(path.dirname(page), { recursive: true });
  fs.writeFileSync(page, 'older page');
  const env = { ...process.env, HOME: home };
  delete env.XDG_DATA_HOME;
  delete env.DISPLAY;
  const run = spawnSync('mono', ['bin/Debug/net48/BraveviaSetup.exe', '--silent'], { env, encoding: 'utf8' });
  assert.strictEqual(run.status, 1);
  assert.strictEqual(run.stdout + run.stderr, '');
  assert.ok(fs.readFileSync(page).equals(fs.readFileSync('src/desktop.html')));
});

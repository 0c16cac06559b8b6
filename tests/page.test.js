const test = require('node:test');
const assert = require('node:assert');
const fs = require('node:fs');
const http = require('node:http');
const { chromium } = require('playwright-core');

test('page imports CSV, keeps the edit as a draft and exports it', async (t) => {
  const browser = await chromium.launch({
    executablePath: '/usr/bin/chromium',
    args: ['--no-sandbox', '--disable-background-networking', '--disable-component-update', '--disable-sync'],
  });
  // Served over HTTP: Chromium here now and then drops a file:// page's localStorage on reload.
  const server = http.createServer((req, res) => res.end(fs.readFileSync('src/desktop.html'))).listen(0);
  t.after(() => { server.close(); return browser.close(); });
  const page = await browser.newPage();
  await page.goto('http://localhost:' + server.address().port + '/');
  const csv = 'ФИО,Должность,Отдел\r\n"Иванов, ""Иван""",Инженер,ИТ\r\nПетрова,Бухгалтер,Финансы\r\n';
  await page.setInputFiles('#import', { name: 'in.csv', mimeType: 'text/csv', buffer: Buffer.from(csv) });
  await page.locator('td', { hasText: 'Петрова' }).fill('Сидорова');
  await page.reload();
  const [download] = await Promise.all([page.waitForEvent('download'), page.click('#export')]);
  assert.strictEqual(fs.readFileSync(await download.path(), 'utf8'), csv.replace('Петрова', 'Сидорова'));
});

// The grid's jobs, through the example page served by example/serve.sh on ports of the tests' own,
// in Debian's chromium.
const { test, before, after } = require('node:test');
const assert = require('node:assert');
const { spawn } = require('node:child_process');
const fs = require('node:fs');
const path = require('node:path');
const { chromium } = require('playwright-core');

const base = 'http://127.0.0.1:8181/';
const testPage = path.join(__dirname, '../example/TestGrid.aspx');
let server, browser;

before(async () => {
   fs.copyFileSync(path.join(__dirname, 'TestGrid.aspx'), testPage);
   server = spawn('bash', [path.join(__dirname, '../example/serve.sh')],
      { env: { ...process.env, PORT: '8181', FASTCGI_PORT: '9181' }, stdio: ['ignore', 2, 2], detached: true });
   for (let tries = 0; !(await fetch(base + 'Default.aspx').then(r => r.ok, () => false)); tries++)
   {
      assert(tries < 120 && server.exitCode === null, 'the example is not served');
      await new Promise(resolve => setTimeout(resolve, 1000));
   }
   browser = await chromium.launch({ executablePath: '/usr/bin/chromium', args: ['--headless', '--no-sandbox',
      '--disable-gpu', '--disable-background-networking', '--disable-component-update', '--disable-sync', '--no-first-run'] });
});

after(async () => {
   await browser?.close();
   process.kill(-server.pid);
   fs.rmSync(testPage);
});

// Opens a page and records in window.shown each state a row is shown in, in order:
// its number, image file, label text and colour.
async function open(address)
{
   const page = await browser.newPage();
   await page.goto(base + address);
   await page.evaluate(() =>
   {
      window.shown = [];
      new MutationObserver(records =>
      {
         for (const row of new Set(records.map(record => record.target.closest('tr'))))
            if (row)
               shown.push([row.cells[0].innerText, row.querySelector('img').src.split('/').pop(),
                  row.cells[row.cells.length - 1].innerText.trim(), row.style.backgroundColor].join(' '));
      }).observe(document.forms[0], { subtree: true, childList: true, attributes: true });
   });
   return page;
}

// The states the example shows for the row of a number: processing, then finished.
function states(number, primes)
{
   return [`${number} processing.png working on ${number} lightyellow`,
      primes ? `${number} finished.png ${primes} primes lightgreen` : `${number} none.png 0 primes lightgrey`];
}

// Clicks Start and waits until the end is reported, and a moment more for a second report.
async function run(page)
{
   await page.click('text=Start');
   await page.waitForFunction(() => document.getElementById('status').innerText != '');
   await page.waitForTimeout(500);
   assert.strictEqual(await page.innerText('#status'), 'All tasks ended.');
}

test('Start runs the rows in order to their results and reports the end once', async () =>
{
   const page = await open('Default.aspx?items=3,1');
   await run(page);
   assert.deepStrictEqual(await page.evaluate(() => shown), [...states(3, 2), ...states(1, 0)]);

   const empty = await open('Default.aspx?items=');
   await run(empty);
   assert.deepStrictEqual(await empty.evaluate(() => shown), []);
});

test('Cancel stops the run after the current row; Start again runs every row', async () =>
{
   const page = await open('Default.aspx?items=2,3,5');
   await page.click('text=Start');
   await page.waitForFunction(() => shown.length == 1);
   await page.click('#Cancel');
   await page.waitForTimeout(1500);
   assert.deepStrictEqual(await page.evaluate(() => shown), states(2, 1));
   assert.strictEqual(await page.innerText('#status'), '');

   await page.evaluate(() => shown = []);
   await run(page);
   assert.deepStrictEqual(await page.evaluate(() => shown), [...states(2, 1), ...states(3, 2), ...states(5, 3)]);
});

test('an ImageID naming no control of the row is refused with its message, and no row changes', async () =>
{
   const page = await open('TestGrid.aspx?ImageID=Missing');
   page.on('dialog', dialog => dialog.dismiss());
   const dialog = page.waitForEvent('dialog');
   await page.click('text=Start');
   assert.strictEqual((await dialog).message(), 'The ImageID property has an invalid value. Make sure the image control exists.');
   assert.deepStrictEqual(await page.evaluate(() => shown), []);
});

test('a label whose text holds an apostrophe is shown as it is, processing and then finished', async () =>
{
   const page = await open('TestGrid.aspx');
   await page.click('text=Start');
   await page.waitForTimeout(1500);
   assert.deepStrictEqual(await page.evaluate(() => shown), ["it's processing.png it's ", "it's finished.png it's ",
      "O'Brien processing.png O'Brien ", "O'Brien finished.png O'Brien "]);
});

// The jobs of the column on the example site, in headless Chromium. The README's test command starts the
// site on 127.0.0.1:$SITE_PORT (8080 if unset) before this runs, and stops it after.
import { test, before, after } from 'node:test';
import assert from 'node:assert/strict';
import { chromium } from 'playwright-core';

const site = `http://127.0.0.1:${process.env.SITE_PORT || 8080}/`;
let browser, page;

before(async () => {
  browser = await chromium.launch({ executablePath: '/usr/bin/chromium', args: ['--headless', '--no-sandbox', '--disable-gpu',
    '--disable-background-networking', '--disable-component-update', '--disable-sync', '--no-first-run'] });
  page = await browser.newPage();
});
after(() => browser.close());

async function section(list) {
  await page.goto(site);
  return page.locator('h3', { hasText: list }).locator('xpath=following-sibling::p').first();
}

async function createColumn(list, name, source, count, prefix, required = false) {
  await (await section(list)).getByText('New column').click();
  await page.fill('#Name', name);
  await page.setChecked('#Required', required);
  await page.selectOption('select', source);
  await page.fill('[id$=ItemLimitControl]', count);
  await page.fill('[id$=PrefixControl]', prefix);
  await page.click('#SaveButton');
}

async function openItem(list, link, nth = 0) {
  const p = (await section(list)).locator('xpath=following-sibling::p').first();
  await p.getByText(link, { exact: true }).nth(nth).click();
}

// Types into the column's box and returns the suggested titles, or null when no request was sent.
async function type(field, text) {
  let sent = false;
  const watch = r => { if (r.url().endsWith('/_vti_bin/lists.asmx')) sent = true; };
  page.on('request', watch);
  await page.locator(`#${field}_LookupValue`).pressSequentially(text);
  await page.waitForTimeout(700);
  page.off('request', watch);
  return sent ? page.locator(`#LookupListValue_${field} td`).allTextContents() : null;
}

test('a column is created with its source list, suggestion count and threshold', async () => {
  await createColumn('Orders', 'Country', 'Countries', '3', '2');
  await (await section('Orders')).getByText('Change column Country').click();
  assert.equal(await page.inputValue('[id$=ItemLimitControl]'), '3');
  assert.equal(await page.inputValue('[id$=PrefixControl]'), '2');
  assert.deepEqual(await page.locator('option').allTextContents(), ['Countries']);
});

test('the new form suggests titles from the threshold on, and a click is saved', async () => {
  await openItem('Orders', 'New item');
  assert.equal(await type('Field0', 'B'), null);
  assert.deepEqual(await type('Field0', 'e'), ['Belarus', 'Belgium', 'Belize']);
  await page.locator('#Field0_LookupValue').press('Backspace');
  await page.locator('#Field0_LookupValue').press('Backspace');
  assert.deepEqual(await page.locator('#LookupListValue_Field0 td').allTextContents(), []);
  assert.deepEqual(await type('Field0', 'den'), ['Denmark']);
  await page.click('#LookupListValue_Field0 >> text=Denmark');
  assert.equal(await page.inputValue('#Field0_LookupValue'), 'Denmark');
  assert.equal(await page.inputValue('#Field0_LookupHiddenValue'), '1');
  await page.click('#SaveButton');
  assert.match(await page.textContent('form'), /Country: Denmark/);
});

test('the edit form shows the stored value, saves none once the box is emptied, and saves a new one', async () => {
  await openItem('Orders', 'Edit', 2);
  assert.equal(await page.inputValue('#Field0_LookupValue'), 'Denmark');
  assert.equal(await page.inputValue('#Field0_LookupHiddenValue'), '1;#Denmark');
  await page.locator('#Field0_LookupValue').selectText();
  await page.locator('#Field0_LookupValue').press('Backspace');
  await page.click('#SaveButton');
  assert.match(await page.textContent('form'), /Country: \s*Back/);
  await openItem('Orders', 'Edit', 2);
  assert.deepEqual(await type('Field0', 'Au'), ['Austria']);
  await page.click('#LookupListValue_Field0 >> text=Austria');
  await page.click('#SaveButton');
  assert.match(await page.textContent('form'), /Country: Austria/);
});

test('the display form shows the title with no boxes', async () => {
  await openItem('Orders', 'Display', 2);
  assert.match(await page.textContent('form'), /Country: Austria/);
  assert.equal(await page.locator('input[type=text], #LookupListValue_Field0').count(), 0);
});

test('the column page changes the saved values, and an empty box keeps one', async () => {
  await (await section('Orders')).getByText('Change column Country').click();
  await page.fill('[id$=ItemLimitControl]', '5');
  await page.fill('[id$=PrefixControl]', '');
  await page.click('#SaveButton');
  await (await section('Orders')).getByText('Change column Country').click();
  assert.equal(await page.inputValue('[id$=ItemLimitControl]'), '5');
  assert.equal(await page.inputValue('[id$=PrefixControl]'), '2');
});

test('a source list the user cannot view shows a message instead of the boxes', async () => {
  await createColumn('Orders', 'Salary', 'Salaries', '3', '1');
  await openItem('Orders', 'New item');
  assert.match(await page.textContent('form'), /Salary: .*You don't have access to the source list/s);
  assert.equal(await page.locator('#Field1_LookupValue').count(), 0);
});

test('a required column refuses to save empty; one that is not required saves empty', async () => {
  await createColumn('Orders', 'Approver', 'Countries', '3', '1', true);
  await openItem('Orders', 'New item');
  await page.click('#SaveButton');
  assert.match(await page.textContent('form'), /Please fill in this mandatory field/);
  await type('Field2', 'C');
  await page.click('#LookupListValue_Field2 >> text=Canada');
  await page.click('#SaveButton');
  assert.match(await page.textContent('form'), /Country: \s*Salary: \s*Approver: Canada/);
});

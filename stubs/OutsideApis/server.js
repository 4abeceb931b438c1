// Stand-in for the outside HTTP APIs velbeVo calls: the TAS datahub, Fivewin and Btrak APIs, answered from data.json.
// Usage: node server.js [port]   (listens on 127.0.0.1; every request and every stored post goes to stdout)
const http = require('http');
const fs = require('fs');
const path = require('path');

const port = Number(process.argv[2] || 18080);
const data = JSON.parse(fs.readFileSync(path.join(__dirname, 'data.json'), 'utf8'));

const text = v => String(v ?? '').toLowerCase();
const same = (a, b) => text(a) === text(b);
const has = (a, b) => text(a).includes(text(b));
const byIds = (list, key, ids) => String(ids || '').split(',').map(id => list.find(r => String(r[key]) === id.trim())).filter(Boolean);
const xml = (tag, r) => `<${tag}>` + Object.entries(r).map(([k, v]) => `<${k}>${v ?? ''}</${k}>`).join('') + `</${tag}>`;
// Fivewin wraps every answer: Response holds the payload as text (JSON or XML), null when nothing was found.
const fivewin = response => ({ Response: response ?? null, IsSuccessful: response != null });
const json = record => record && JSON.stringify(record);
const store = (list, post) => {
  data[list].push(post);
  console.log(`stored ${list} ${JSON.stringify(post)}`);
  return { Id: data[list].length, IsSuccessful: true };
};
// Personal fields are overwritten as velbeVo does it for its own records: <kind><random>.<field>.
const forget = (records, kind, fields, random) => records.map(r => {
  fields.forEach(f => { r[f] = `${kind}${random}.${f}`; });
  return r;
});
const clientFields = ['CdContactFirstName', 'CdContactSurname', 'CdEMail', 'CdTelephone1', 'CdTelephone2', 'CdAddress1', 'CdAddress2', 'CdPostcode'];
const groupName = c => data.fivewinClientGroups.find(g => g.Id === c.CdClientGroup)?.GroupName;
const searchRow = c => ({
  clCode: c.CdCounter, clTitle: c.CdContactTitle, clFirstName: c.CdContactFirstName, clLastName: c.CdContactSurname,
  clCompanyName: c.CdCompanyName, clPostCode: c.CdPostcode, clAddress1: c.CdAddress1, clAddress2: c.CdAddress2,
  clAddress3: c.CdTown, clAddress4: c.CdCounty, clAddress: [c.CdAddress1, c.CdAddress2, c.CdTown, c.CdCounty].filter(Boolean).join(', '),
  clEmailAddress: c.CdEMail, clFileImportCode: String(c.CdCounter), cgOrganisationName: groupName(c), clClientGroupName: groupName(c),
  clFiveStarCode: data.fivewinBookings.filter(b => b.ClientRef === c.CdCounter).map(b => b.BookingCode).join(','),
});

// "METHOD /path" (lower case) -> (query, posted JSON) => answer; undefined answers 404, a string is sent as plain text.
const routes = {
  'GET /datahub/velbevo/api/properties': q => data.properties.filter(p => has(p.Name, q.propertyName || ''))
    .slice(0, Number(q.limit) || 10).map(p => ({ PropertyID: p.PropertyId, Name: p.Name, CountryCode: p.CountryCode })),
  'POST /userdata/getpropertyids': q => data.properties
    .filter(p => same(p.City, q.city) && (same(p.CountryCode, q.country) || same(p.Country, q.country)))
    .map(p => ({ propertyId: String(p.PropertyId), propertyName: p.Name })),
  'POST /userdata/gettasdata': q => data.tasUsers.filter(u => same(u.Email, q.email)).map(u => u.Id).join(','),
  'POST /userdata/gettasinformation': q => byIds(data.tasUsers, 'Id', q.tasIds).map(u => xml('User', u)).join(''),
  'POST /userdata/gettasinformationtodelete': q => forget(byIds(data.tasUsers, 'Id', q.tasIds), 'User', ['FirstName', 'LastName', 'Email', 'Telephone'], q.randomString)
    .map(u => u.Id).join(','),
  'POST /fivewinapi/searchforclients': (q, sent) => fivewin(JSON.stringify(data.fivewinClients.map(searchRow)
    .filter(row => Object.entries(sent).every(([field, value]) => !value || has(row[field], value))))),
  'POST /fivewinapi/getclientrecord': q => fivewin(json(data.fivewinClients.find(c => String(c.CdCounter) === q.clientRef))),
  'POST /fivewinapi/getclientgroup': q => fivewin(json(data.fivewinClientGroups.find(g => String(g.Id) === q.clientGroup))),
  'GET /fivewinapi/getbookingdetails': q => data.fivewinBookings.find(b => same(b.BookingCode, q.fiveStarRef)) ?? null,
  'POST /fivewinapi/getfivewindata': q => fivewin(data.fivewinClients.filter(c => same(c.CdEMail, q.email)).map(c => c.CdCounter).join(',')),
  'POST /fivewinapi/getfivewininformation': q => fivewin(byIds(data.fivewinClients, 'CdCounter', q.fivewinids).map(c => xml('Client', c)).join('')),
  'POST /fivewinapi/getfivewininformationtodelete': q => fivewin(forget(byIds(data.fivewinClients, 'CdCounter', q.fivewinids), 'Client', clientFields, q.randomString)
    .map(c => c.CdCounter).join(',')),
  'POST /fivewinapi/savepaymentdetailsofdocusign': (q, sent) => store('fivewinPayments', sent),
  'POST /api/camundaapi/workflow-trigger': (q, sent) => store('btrakWorkflowTriggers', sent),
};

http.createServer((req, res) => {
  let body = '';
  req.on('data', chunk => { body += chunk; });
  req.on('end', () => {
    const url = new URL('http://127.0.0.1' + req.url);
    const route = `${req.method} ${url.pathname.toLowerCase().replace(/(.)\/$/, '$1')}`;
    const propertyId = /^GET \/datahub\/velbevo\/api\/properties\/(\d+)$/.exec(route);
    let status = 200, answer;
    try {
      const sent = body.trim() ? JSON.parse(body) : {};
      answer = propertyId ? data.properties.find(p => p.PropertyId === Number(propertyId[1]))
        : routes[route] && routes[route](Object.fromEntries(url.searchParams), sent);
      if (answer === undefined) { status = 404; answer = 'Not found'; }
    } catch (e) {
      status = 400;
      answer = e.message;
    }
    const plain = typeof answer === 'string';
    res.writeHead(status, { 'Content-Type': plain ? 'text/plain; charset=utf-8' : 'application/json; charset=utf-8' });
    res.end(plain ? answer : JSON.stringify(answer));
    console.log(`${new Date().toISOString()} ${req.method} ${req.url} ${status}`);
  });
}).listen(port, '127.0.0.1', () => console.log(`listening on 127.0.0.1:${port}`));

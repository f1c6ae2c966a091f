// Stand-in for a MongoDB server, used by Dravonix.Data's tests and example.
// It speaks MongoDB's wire protocol (OP_QUERY handshake, OP_MSG afterwards) on
// loopback only and keeps all data in memory; it is lost when the process ends.
// Query matching, sorting, projection, aggregation and update operators are
// handed to `mingo`; BSON encoding and decoding to `bson`.
//
// Numbers are kept as JS numbers, so an Int64 or a whole-valued Double comes back as
// Int32 when it fits (an Int64 beyond that as Double); typed C# fields read them fine.
//
// Usage: node server.js [port]   (port: argument, else $MONGOD_PORT, else 27017;
// 0 picks a free port). Prints "listening on <port>" once it is ready.
'use strict';

const net = require('net');
const { serialize, deserialize, BSONRegExp, ObjectId, Long, EJSON } = require('bson');
const { Query, Aggregator, update: applyOperators } = require('mingo');

const OP_REPLY = 1, OP_QUERY = 2004, OP_MSG = 2013;

// ---------------------------------------------------------------- BSON helpers

const isPlain = (v) => v !== null && typeof v === 'object' && Object.getPrototypeOf(v) === Object.prototype;

// BSON regexes become JS RegExps mingo can use ('s' is dotAll; 'x' and 'l' have no JS equivalent).
function fixRegexes(v) {
  if (v instanceof BSONRegExp) return new RegExp(v.pattern, [...v.options].filter((f) => 'imsu'.includes(f)).join(''));
  if (Array.isArray(v)) return v.map(fixRegexes);
  if (isPlain(v)) for (const k of Object.keys(v)) v[k] = fixRegexes(v[k]);
  return v;
}
const decode = (buf) => fixRegexes(deserialize(buf, { bsonRegExp: true }));
const encode = (doc) => serialize(doc, { ignoreUndefined: true });
const copy = (doc) => decode(encode(doc));
const idKey = (id) => EJSON.stringify(id);
const sameBytes = (a, b) => encode(a).equals(encode(b));

class CommandError extends Error {
  constructor(code, message) { super(message); this.code = code; }
}

// ---------------------------------------------------------------- storage

const dbs = new Map(); // db name -> Map(collection name -> Map(idKey -> document))
const indexes = new Map(); // "db.coll" -> Map(index name -> index spec)
const cursors = new Map(); // cursor id -> { ns, docs }
let nextCursorId = 1;
const ID_INDEX = { v: 2, key: { _id: 1 }, name: '_id_' }; // the index every collection has

// A collection's documents; a missing one reads as empty, and is made when `create` is set.
function getColl(db, name, create = false) {
  if (!dbs.get(db)?.has(name)) {
    if (!create) return new Map();
    if (!dbs.has(db)) dbs.set(db, new Map());
    dbs.get(db).set(name, new Map());
  }
  return dbs.get(db).get(name);
}

function dropColl(db, name) {
  indexes.delete(`${db}.${name}`);
  return dbs.has(db) && dbs.get(db).delete(name);
}

// Stored documents matching `filter`, in natural (insertion) order or sorted.
function matching(coll, filter, sort) {
  const cursor = new Query(filter || {}).find([...coll.values()]);
  if (sort && Object.keys(sort).length) cursor.sort(sort);
  return cursor.all();
}

function project(doc, fields) {
  if (!doc || !fields || !Object.keys(fields).length) return doc;
  return new Query({}).find([doc], fields).all()[0];
}

function withIdFirst(doc) {
  const { _id, ...rest } = doc;
  return { _id: _id === undefined ? new ObjectId() : _id, ...rest };
}

function insertDoc(coll, ns, doc) {
  doc = withIdFirst(doc);
  const key = idKey(doc._id);
  if (coll.has(key)) {
    throw new CommandError(11000, `E11000 duplicate key error collection: ${ns} index: _id_ dup key: { _id: ${key} }`);
  }
  coll.set(key, doc);
  return doc;
}

// The document an upsert starts from: the equality conditions of the query.
function seedFromQuery(q, doc = {}) {
  for (const [k, v] of Object.entries(q || {})) {
    if (k === '$and') v.forEach((c) => seedFromQuery(c, doc));
    if (k.startsWith('$') || v instanceof RegExp) continue;
    const ops = isPlain(v) && Object.keys(v).some((x) => x.startsWith('$'));
    if (ops && !('$eq' in v)) continue;
    const parts = k.split('.');
    let target = doc;
    for (const p of parts.slice(0, -1)) target = isPlain(target[p]) ? target[p] : (target[p] = {});
    target[parts[parts.length - 1]] = ops ? v.$eq : v;
  }
  return doc;
}

const isReplacement = (u) => !Array.isArray(u) && !Object.keys(u).some((k) => k.startsWith('$'));

// Returns the updated copy of `doc` for an update `u`: a replacement document,
// an update-operator document or an aggregation pipeline.
function applyUpdate(doc, u, { inserting = false, arrayFilters, query } = {}) {
  let out;
  if (Array.isArray(u)) {
    out = new Aggregator(u).run([copy(doc)])[0];
  } else if (isReplacement(u)) {
    const { _id, ...rest } = u;
    out = { _id: _id !== undefined ? _id : doc._id, ...rest };
  } else {
    const mod = { ...u };
    if (inserting && mod.$setOnInsert) mod.$set = { ...mod.$set, ...mod.$setOnInsert };
    delete mod.$setOnInsert;
    out = copy(doc);
    if (Object.keys(mod).length) applyOperators(out, mod, arrayFilters, query); // query: for positional '$' paths
  }
  if (doc._id !== undefined && idKey(out._id) !== idKey(doc._id)) {
    throw new CommandError(66, "Performing an update on the path '_id' would modify the immutable field '_id'");
  }
  if (out._id === undefined) delete out._id;
  return out;
}

// Upsert: builds the new document from the query and the update, then stores it.
function upsert(coll, ns, q, u, arrayFilters) {
  const seed = seedFromQuery(copy(q || {}));
  const base = isReplacement(u) ? (seed._id !== undefined ? { _id: seed._id } : {}) : seed;
  return insertDoc(coll, ns, applyUpdate(base, u, { inserting: true, arrayFilters }));
}

// Replaces a stored document (same _id, so it keeps its place); true if it changed.
function store(coll, oldDoc, newDoc) {
  if (sameBytes(oldDoc, newDoc)) return false;
  coll.set(idKey(oldDoc._id), withIdFirst(newDoc));
  return true;
}

// Cursor replies: the first batch (batchSize if given), the rest kept for getMore.
function cursorReply(ns, docs, cmd) {
  const size = cmd.batchSize ?? cmd.cursor?.batchSize;
  let id = 0;
  if (size !== undefined && size < docs.length && !cmd.singleBatch) {
    id = nextCursorId++;
    cursors.set(id, { ns, docs: docs.slice(size) });
    docs = docs.slice(0, size);
  }
  return { cursor: { firstBatch: docs, id: Long.fromNumber(id), ns }, ok: 1 };
}

// ---------------------------------------------------------------- commands

let connectionCount = 0;

function helloReply(connectionId) {
  return {
    helloOk: true, ismaster: true, isWritablePrimary: true,
    maxBsonObjectSize: 16777216, maxMessageSizeBytes: 48000000, maxWriteBatchSize: 100000,
    localTime: new Date(), logicalSessionTimeoutMinutes: 30, connectionId,
    minWireVersion: 0, maxWireVersion: 21, readOnly: false, ok: 1,
  };
}

const commands = {
  hello: (cmd, db, conn) => helloReply(conn.id),
  ismaster: (cmd, db, conn) => helloReply(conn.id),
  ping: () => ({ ok: 1 }),
  buildinfo: () => ({ version: '7.0.0', versionArray: [7, 0, 0, 0], gitVersion: 'stub', bits: 64, maxBsonObjectSize: 16777216, ok: 1 }),
  endsessions: () => ({ ok: 1 }),
  killsessions: () => ({ ok: 1 }),

  find(cmd, db) {
    const ns = `${db}.${cmd.find}`;
    let limit = cmd.limit || 0;
    if (limit < 0) { limit = -limit; cmd.singleBatch = true; }
    const cursor = new Query(cmd.filter || {}).find([...getColl(db, cmd.find).values()], cmd.projection || {});
    if (cmd.sort && Object.keys(cmd.sort).length) cursor.sort(cmd.sort);
    if (cmd.skip) cursor.skip(cmd.skip);
    if (limit) cursor.limit(limit);
    return cursorReply(ns, cursor.all(), cmd);
  },

  getmore(cmd, db) {
    const id = Number(cmd.getMore);
    const c = cursors.get(id);
    if (!c) throw new CommandError(43, `cursor id ${id} not found`);
    const size = cmd.batchSize || c.docs.length;
    const batch = c.docs.splice(0, size);
    if (!c.docs.length) cursors.delete(id);
    return { cursor: { nextBatch: batch, id: Long.fromNumber(c.docs.length ? id : 0), ns: c.ns }, ok: 1 };
  },

  killcursors(cmd) {
    const ids = (cmd.cursors || []).map(Number);
    const killed = ids.filter((id) => cursors.delete(id));
    const notFound = ids.filter((id) => !killed.includes(id));
    const asLongs = (a) => a.map((id) => Long.fromNumber(id));
    return { cursorsKilled: asLongs(killed), cursorsNotFound: asLongs(notFound), cursorsAlive: [], cursorsUnknown: [], ok: 1 };
  },

  aggregate(cmd, db) {
    const resolver = (name) => [...getColl(db, name).values()].map(copy);
    const source = typeof cmd.aggregate === 'string' ? resolver(cmd.aggregate) : [];
    const docs = new Aggregator(cmd.pipeline || [], { collectionResolver: resolver }).run(source);
    return cursorReply(`${db}.${cmd.aggregate}`, docs, cmd);
  },

  count(cmd, db) {
    const docs = matching(getColl(db, cmd.count), cmd.query).slice(cmd.skip || 0);
    return { n: cmd.limit ? Math.min(docs.length, Math.abs(cmd.limit)) : docs.length, ok: 1 };
  },

  distinct(cmd, db) {
    const values = new Map();
    for (const doc of matching(getColl(db, cmd.distinct), cmd.query)) {
      let vals = [doc];
      for (const part of cmd.key.split('.')) {
        vals = vals.flatMap((v) => (Array.isArray(v) ? v : [v])).map((v) => (v && typeof v === 'object' ? v[part] : undefined));
      }
      for (const v of vals.flatMap((x) => (Array.isArray(x) ? x : [x]))) {
        if (v !== undefined) values.set(idKey(v), v);
      }
    }
    return { values: [...values.values()], ok: 1 };
  },

  insert(cmd, db) {
    const ns = `${db}.${cmd.insert}`, coll = getColl(db, cmd.insert, true);
    const writeErrors = [];
    let n = 0;
    for (const [index, doc] of (cmd.documents || []).entries()) {
      try { insertDoc(coll, ns, doc); n++; } catch (e) {
        writeErrors.push({ index, code: e.code || 2, errmsg: e.message });
        if (cmd.ordered !== false) break;
      }
    }
    return writeErrors.length ? { n, writeErrors, ok: 1 } : { n, ok: 1 };
  },

  update(cmd, db) {
    const ns = `${db}.${cmd.update}`, coll = getColl(db, cmd.update, true);
    const writeErrors = [], upserted = [];
    let n = 0, nModified = 0;
    for (const [index, s] of (cmd.updates || []).entries()) {
      try {
        let docs = matching(coll, s.q, s.sort);
        if (!s.multi) docs = docs.slice(0, 1);
        if (!docs.length && s.upsert) {
          upserted.push({ index, _id: upsert(coll, ns, s.q, s.u, s.arrayFilters)._id });
          n++;
          continue;
        }
        for (const doc of docs) {
          const updated = applyUpdate(doc, s.u, { arrayFilters: s.arrayFilters, query: s.q });
          n++;
          if (store(coll, doc, updated)) nModified++;
        }
      } catch (e) {
        writeErrors.push({ index, code: e.code || 2, errmsg: e.message });
        if (cmd.ordered !== false) break;
      }
    }
    const reply = { n, nModified, ok: 1 };
    if (upserted.length) reply.upserted = upserted;
    if (writeErrors.length) reply.writeErrors = writeErrors;
    return reply;
  },

  delete(cmd, db) {
    const coll = getColl(db, cmd.delete);
    let n = 0;
    for (const s of cmd.deletes || []) {
      let docs = matching(coll, s.q);
      if (s.limit === 1) docs = docs.slice(0, 1);
      for (const doc of docs) if (coll.delete(idKey(doc._id))) n++;
    }
    return { n, ok: 1 };
  },

  findandmodify(cmd, db) {
    const name = cmd.findAndModify ?? cmd.findandmodify;
    const ns = `${db}.${name}`, coll = getColl(db, name, true);
    const [doc] = matching(coll, cmd.query, cmd.sort);
    let value = null;
    const lastErrorObject = { n: 0 };
    if (doc && cmd.remove) {
      coll.delete(idKey(doc._id));
      value = doc;
      lastErrorObject.n = 1;
    } else if (doc && cmd.update) {
      const updated = applyUpdate(doc, cmd.update, { arrayFilters: cmd.arrayFilters, query: cmd.query });
      store(coll, doc, updated);
      value = cmd.new ? coll.get(idKey(doc._id)) : doc;
      Object.assign(lastErrorObject, { n: 1, updatedExisting: true });
    } else if (!doc && cmd.upsert && cmd.update) {
      const created = upsert(coll, ns, cmd.query, cmd.update, cmd.arrayFilters);
      value = cmd.new ? created : null;
      Object.assign(lastErrorObject, { n: 1, updatedExisting: false, upserted: created._id });
    } else if (cmd.update) {
      lastErrorObject.updatedExisting = false;
    }
    return { lastErrorObject, value: project(value, cmd.fields), ok: 1 };
  },

  create: (cmd, db) => (getColl(db, cmd.create, true), { ok: 1 }),
  drop: (cmd, db) => (dropColl(db, cmd.drop), { ns: `${db}.${cmd.drop}`, nIndexesWas: 1, ok: 1 }),

  dropdatabase(cmd, db) {
    for (const name of dbs.has(db) ? [...dbs.get(db).keys()] : []) dropColl(db, name);
    dbs.delete(db);
    return { dropped: db, ok: 1 };
  },

  listcollections(cmd, db) {
    const all = [...(dbs.get(db) || new Map()).keys()].map((name) => ({
      name, type: 'collection', options: {}, info: { readOnly: false }, idIndex: ID_INDEX,
    }));
    return cursorReply(`${db}.$cmd.listCollections`, matching(new Map(all.map((c) => [c.name, c])), cmd.filter), cmd);
  },

  listdatabases(cmd) {
    const all = [...dbs.keys()].map((name) => ({ name, sizeOnDisk: 0, empty: dbs.get(name).size === 0 }));
    const databases = matching(new Map(all.map((d) => [d.name, d])), cmd.filter);
    return { databases: cmd.nameOnly ? databases.map(({ name }) => ({ name })) : databases, totalSize: 0, ok: 1 };
  },

  createindexes(cmd, db) {
    const ns = `${db}.${cmd.createIndexes}`;
    const created = !dbs.get(db)?.has(cmd.createIndexes);
    getColl(db, cmd.createIndexes, true);
    if (!indexes.has(ns)) indexes.set(ns, new Map([['_id_', ID_INDEX]]));
    const known = indexes.get(ns), before = known.size;
    for (const spec of cmd.indexes || []) known.set(spec.name, { v: 2, ...spec });
    return { createdCollectionAutomatically: created, numIndexesBefore: before, numIndexesAfter: known.size, ok: 1 };
  },

  listindexes(cmd, db) {
    const ns = `${db}.${cmd.listIndexes}`;
    if (!dbs.get(db)?.has(cmd.listIndexes)) throw new CommandError(26, `ns does not exist: ${ns}`);
    const known = indexes.get(ns) || new Map([['_id_', ID_INDEX]]);
    return cursorReply(ns, [...known.values()], cmd);
  },

  dropindexes(cmd, db) {
    const known = indexes.get(`${db}.${cmd.dropIndexes}`) || new Map();
    const was = Math.max(known.size, 1);
    for (const [name, spec] of known) {
      const wanted = cmd.index === '*' || [].concat(cmd.index).some((i) => i === name || (isPlain(i) && sameBytes(i, spec.key)));
      if (wanted && name !== '_id_') known.delete(name);
    }
    return { nIndexesWas: was, ok: 1 };
  },
};

function runCommand(cmd, conn) {
  const name = Object.keys(cmd)[0] || '';
  const db = cmd.$db || 'admin';
  const handler = commands[name.toLowerCase()];
  try {
    if (!handler) throw new CommandError(59, `no such command: '${name}'`);
    return handler(cmd, db, conn);
  } catch (e) {
    if (!(e instanceof CommandError)) process.stderr.write(`${name} failed: ${e.message}\n`);
    return { ok: 0, errmsg: e.message, code: typeof e.code === 'number' ? e.code : 2 };
  }
}

// ---------------------------------------------------------------- wire protocol

let nextRequestId = 1;

function header(length, responseTo, opCode) {
  const h = Buffer.alloc(16);
  h.writeInt32LE(length, 0);
  h.writeInt32LE(nextRequestId++, 4);
  h.writeInt32LE(responseTo, 8);
  h.writeInt32LE(opCode, 12);
  return h;
}

function opMsgReply(responseTo, doc) {
  const body = encode(doc);
  const flagsAndKind = Buffer.alloc(5); // flagBits 0, section kind 0
  return Buffer.concat([header(16 + 5 + body.length, responseTo, OP_MSG), flagsAndKind, body]);
}

function opReply(responseTo, doc) {
  const body = encode(doc);
  const fields = Buffer.alloc(20); // responseFlags, cursorID (int64), startingFrom, numberReturned
  fields.writeInt32LE(1, 16);
  return Buffer.concat([header(16 + 20 + body.length, responseTo, OP_REPLY), fields, body]);
}

// Handles one complete message; returns the reply buffer, or null when none is due.
function handleMessage(msg, conn) {
  const requestId = msg.readInt32LE(4), opCode = msg.readInt32LE(12);
  if (opCode === OP_QUERY) {
    const nameEnd = msg.indexOf(0, 20);
    const fullName = msg.toString('utf8', 20, nameEnd);
    const docStart = nameEnd + 1 + 8; // skip numberToSkip, numberToReturn
    let query = decode(msg.subarray(docStart, docStart + msg.readInt32LE(docStart)));
    if (query.$query) query = query.$query;
    return opReply(requestId, runCommand({ ...query, $db: fullName.split('.')[0] }, conn));
  }
  if (opCode !== OP_MSG) {
    process.stderr.write(`ignoring message with opcode ${opCode}\n`);
    return null;
  }
  const flags = msg.readUInt32LE(16);
  const end = msg.length - (flags & 1 ? 4 : 0); // checksumPresent: skip the trailing CRC-32C
  let pos = 20, body = {};
  const sequences = [];
  while (pos < end) {
    const kind = msg[pos++];
    if (kind === 0) {
      const size = msg.readInt32LE(pos);
      body = decode(msg.subarray(pos, pos + size));
      pos += size;
    } else {
      const sectionEnd = pos + msg.readInt32LE(pos);
      const idEnd = msg.indexOf(0, pos + 4);
      const docs = [];
      for (let p = idEnd + 1; p < sectionEnd; p += msg.readInt32LE(p)) docs.push(decode(msg.subarray(p, p + msg.readInt32LE(p))));
      sequences.push([msg.toString('utf8', pos + 4, idEnd), docs]);
      pos = sectionEnd;
    }
  }
  for (const [id, docs] of sequences) body[id] = (body[id] || []).concat(docs);
  const reply = runCommand(body, conn);
  return flags & 2 ? null : opMsgReply(requestId, reply); // moreToCome: the client expects no reply
}

const server = net.createServer((socket) => {
  const conn = { id: ++connectionCount };
  let pending = Buffer.alloc(0);
  socket.on('data', (chunk) => {
    pending = pending.length ? Buffer.concat([pending, chunk]) : chunk;
    while (pending.length >= 4 && pending.length >= pending.readInt32LE(0)) {
      const length = pending.readInt32LE(0);
      if (length < 16) return socket.destroy(); // not a MongoDB message
      const msg = pending.subarray(0, length);
      pending = pending.subarray(length);
      let reply = null;
      try { reply = handleMessage(msg, conn); } catch (e) { process.stderr.write(`bad message: ${e.stack}\n`); }
      if (reply) socket.write(reply);
    }
  });
  socket.on('error', () => {});
});

const port = Number(process.argv[2] || process.env.MONGOD_PORT || 27017);
server.listen(port, '127.0.0.1', () => {
  process.stdout.write(`listening on ${server.address().port}\n`);
});

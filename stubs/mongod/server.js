// Stand-in for a MongoDB server, used by Dravonix.Data's tests and example.
// It speaks MongoDB's wire protocol (OP_QUERY handshake, OP_MSG afterwards) on
// loopback only and keeps all data in memory; it is lost when the process ends.
// It answers only what the project's calls send: the handshake (hello / isMaster),
// find, aggregate, update (a replacement by _id, with or without upsert, or a $set with any $inc),
// delete and findAndModify (remove). Query matching, sorting, aggregation and the
// $set and $inc operators are handed to `mingo`; BSON encoding and decoding to `bson`.
//
// Numbers are kept as JS numbers, so an Int64 or a whole-valued Double comes back as
// Int32 when it fits (an Int64 beyond that as Double); typed C# fields read them fine.
//
// Usage: node server.js [port]   (port: argument, else $MONGOD_PORT, else 27017;
// 0 picks a free port). Prints "listening on <port>" once it is ready.
'use strict';

const net = require('net');
const { serialize, deserialize, BSONRegExp, Long, EJSON } = require('bson');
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
const idKey = (id) => EJSON.stringify(id);
const sameBytes = (a, b) => encode(a).equals(encode(b));

// ---------------------------------------------------------------- storage

const dbs = new Map(); // db name -> Map(collection name -> Map(idKey -> document))

// A collection's documents; a missing one reads as empty, and is made when `create` is set.
function getColl(db, name, create = false) {
  if (!dbs.get(db)?.has(name)) {
    if (!create) return new Map();
    if (!dbs.has(db)) dbs.set(db, new Map());
    dbs.get(db).set(name, new Map());
  }
  return dbs.get(db).get(name);
}

// A mingo cursor over the stored documents matching `filter`, in natural (insertion) order.
const matching = (coll, filter) => new Query(filter).find([...coll.values()]);

// Replaces a stored document (same _id, so it keeps its place); true if it changed.
function store(coll, oldDoc, newDoc) {
  if (sameBytes(oldDoc, newDoc)) return false;
  coll.set(idKey(oldDoc._id), newDoc);
  return true;
}

// Every reply holds the whole result in its first batch: no cursor is left open.
const cursorReply = (ns, docs) => ({ cursor: { firstBatch: docs, id: Long.ZERO, ns }, ok: 1 });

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

  find(cmd, db) {
    const cursor = matching(getColl(db, cmd.find), cmd.filter);
    if (cmd.sort) cursor.sort(cmd.sort);
    if (cmd.skip) cursor.skip(cmd.skip);
    if (cmd.limit) cursor.limit(cmd.limit);
    return cursorReply(`${db}.${cmd.find}`, cursor.all());
  },

  aggregate(cmd, db) {
    const docs = new Aggregator(cmd.pipeline).run([...getColl(db, cmd.aggregate).values()]);
    return cursorReply(`${db}.${cmd.aggregate}`, docs);
  },

  // A replacement filters by its own _id, so it matches one document at most; an upsert stores it as it is.
  update(cmd, db) {
    const coll = getColl(db, cmd.update, true);
    const upserted = [];
    let n = 0, nModified = 0;
    for (const [index, s] of cmd.updates.entries()) {
      const docs = matching(coll, s.q).all();
      if (!docs.length && s.upsert) {
        coll.set(idKey(s.u._id), s.u);
        upserted.push({ index, _id: s.u._id });
        n++;
      }
      for (const doc of docs) {
        n++;
        if (s.u.$set ? applyOperators(doc, s.u).length : store(coll, doc, s.u)) nModified++;
      }
    }
    const reply = { n, nModified, ok: 1 };
    if (upserted.length) reply.upserted = upserted;
    return reply;
  },

  delete(cmd, db) {
    const coll = getColl(db, cmd.delete);
    let n = 0;
    for (const s of cmd.deletes) {
      for (const doc of matching(coll, s.q).all()) if (coll.delete(idKey(doc._id))) n++;
    }
    return { n, ok: 1 };
  },

  // Only the remove form is sent (FindOneAndDeleteAsync): the first match goes, and is returned.
  findandmodify(cmd, db) {
    const coll = getColl(db, cmd.findAndModify);
    const [doc] = matching(coll, cmd.query).all();
    if (doc) coll.delete(idKey(doc._id));
    return { lastErrorObject: { n: doc ? 1 : 0 }, value: doc ?? null, ok: 1 };
  },
};

function runCommand(cmd, conn) {
  const name = Object.keys(cmd)[0] || '';
  const handler = commands[name.toLowerCase()];
  try {
    if (!handler) return { ok: 0, errmsg: `no such command: '${name}'`, code: 59 };
    return handler(cmd, cmd.$db, conn);
  } catch (e) {
    process.stderr.write(`${name} failed: ${e.message}\n`);
    return { ok: 0, errmsg: e.message, code: 2 };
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

// Handles one complete message (the OP_QUERY handshake, else an OP_MSG) and returns the reply buffer.
function handleMessage(msg, conn) {
  const requestId = msg.readInt32LE(4), opCode = msg.readInt32LE(12);
  if (opCode === OP_QUERY) {
    const nameEnd = msg.indexOf(0, 20);
    const fullName = msg.toString('utf8', 20, nameEnd);
    const docStart = nameEnd + 1 + 8; // skip numberToSkip, numberToReturn
    const query = decode(msg.subarray(docStart, docStart + msg.readInt32LE(docStart)));
    return opReply(requestId, runCommand({ ...query, $db: fullName.split('.')[0] }, conn));
  }
  let pos = 20, body = {}; // after the header and flagBits
  while (pos < msg.length) {
    const kind = msg[pos++];
    if (kind === 0) {
      const size = msg.readInt32LE(pos);
      body = decode(msg.subarray(pos, pos + size));
      pos += size;
    } else { // kind 1, after the body: a document sequence (updates, deletes)
      const sectionEnd = pos + msg.readInt32LE(pos);
      const idEnd = msg.indexOf(0, pos + 4);
      const docs = [];
      for (let p = idEnd + 1; p < sectionEnd; p += msg.readInt32LE(p)) docs.push(decode(msg.subarray(p, p + msg.readInt32LE(p))));
      body[msg.toString('utf8', pos + 4, idEnd)] = docs;
      pos = sectionEnd;
    }
  }
  return opMsgReply(requestId, runCommand(body, conn));
}

const server = net.createServer((socket) => {
  const conn = { id: ++connectionCount };
  let pending = Buffer.alloc(0);
  socket.on('data', (chunk) => {
    pending = pending.length ? Buffer.concat([pending, chunk]) : chunk;
    while (pending.length >= 4 && pending.length >= pending.readInt32LE(0)) {
      const length = pending.readInt32LE(0);
      const msg = pending.subarray(0, length);
      pending = pending.subarray(length);
      socket.write(handleMessage(msg, conn));
    }
  });
  socket.on('error', () => {});
});

const port = Number(process.argv[2] || process.env.MONGOD_PORT || 27017);
server.listen(port, '127.0.0.1', () => {
  process.stdout.write(`listening on ${server.address().port}\n`);
});

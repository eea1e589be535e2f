#!/usr/bin/env python3
# Stand-in for SQL Server: speaks SqlClient's wire protocol (TDS 7.4) on 127.0.0.1:1433 and runs each
# statement on SQLite, loaded from the scripts given as arguments. Procedures (Name, Body) holds procedures.
import socketserver
import sqlite3
import struct
import sys

DATABASE = 'file:northwind?mode=memory&cache=shared'
COLLATION = bytes.fromhex('0904d00034')
TRANSACTION = struct.pack('<Q', 1)


def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def done(status, count, token=0xFD):
    return struct.pack('<BHHQ', token, status, 0, count)


def envchange(kind, new, old=b''):
    body = bytes([kind, len(new)]) + new + bytes([len(old)]) + old
    return struct.pack('<BH', 0xE3, len(body)) + body


def error(message):
    body = (struct.pack('<IBBH', 50000, 1, 16, len(message)) + message.encode('utf-16-le')
            + b_varchar('stubs') + b_varchar('') + struct.pack('<I', 1))
    return struct.pack('<BH', 0xAA, len(body)) + body + done(0x02, 0)


def result(cursor, token):
    if not cursor.description:
        return done(0x10, max(cursor.rowcount, 0), token)
    out = struct.pack('<BH', 0x81, len(cursor.description))
    for column in cursor.description:
        out += struct.pack('<IHBH', 0, 1, 0xE7, 8000) + COLLATION + b_varchar(column[0])
    rows = cursor.fetchall()
    for row in rows:
        out += b'\xD1'
        for value in row:
            data = str(value).encode('utf-16-le')
            out += b'\xFF\xFF' if value is None else struct.pack('<H', len(data)) + data
    return out + done(0x10, len(rows), token)


def parameters(data, pos):
    found = []
    while pos < len(data):
        name = data[pos + 1:pos + 1 + 2 * data[pos]].decode('utf-16-le')
        pos += 2 + 2 * data[pos] + 8  # name, status, type 0xE7, max length, collation
        length, = struct.unpack_from('<H', data, pos)
        value = None if length == 0xFFFF else data[pos + 2:pos + 2 + length].decode('utf-16-le')
        pos += 2 + (0 if value is None else length)
        found.append((name, value))
    return found


class Client(socketserver.StreamRequestHandler):
    def handle(self):
        self.db = sqlite3.connect(DATABASE, uri=True, isolation_level=None)
        while True:
            kind, data = self.receive()
            if kind is None:
                return
            try:
                self.send(self.answer(kind, data))
            except Exception as e:
                self.send(error(str(e)))

    def receive(self):
        kind, data, status = None, b'', 0
        while not status & 1:
            head = self.rfile.read(8)
            if len(head) < 8:
                return None, b''
            kind, status, length = struct.unpack_from('>BBH', head)
            data += self.rfile.read(length - 8)
        return kind, data

    def send(self, data):
        for start in range(0, max(len(data), 1), 4088):
            part = data[start:start + 4088]
            self.wfile.write(struct.pack('>BBHHBB', 4, start + 4088 >= len(data), len(part) + 8, 0, 1, 0) + part)

    def answer(self, kind, data):
        if kind == 0x12:  # pre-login: version, then encryption not supported
            return bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2])
        if kind == 0x10:
            ack = bytes([1, 0x74, 0, 0, 4]) + b_varchar('stubs') + bytes([16, 0, 0, 0])
            return envchange(7, COLLATION) + struct.pack('<BH', 0xAD, len(ack)) + ack + done(0, 0)
        pos, = struct.unpack_from('<I', data)  # skip ALL_HEADERS
        if kind == 0x01:
            return result(self.db.execute(data[pos:].decode('utf-16-le')), 0xFD)
        if kind == 0x0E:
            request, = struct.unpack_from('<H', data, pos)
            self.db.execute({5: 'BEGIN', 7: 'COMMIT'}.get(request, 'ROLLBACK'))
            if request == 5:
                return envchange(8, TRANSACTION) + done(0, 0)
            return envchange(9 if request == 7 else 10, b'', TRANSACTION) + done(0, 0)
        length, = struct.unpack_from('<H', data, pos)
        if length == 0xFFFF:  # sp_executesql: statement, declarations, then the values
            found = parameters(data, pos + 6)
            sql, values = found[0][1], found[2:]
        else:
            name = data[pos + 2:pos + 2 + 2 * length].decode('utf-16-le')
            body = self.db.execute('SELECT Body FROM Procedures WHERE Name = ?', (name,)).fetchone()
            if body is None:
                raise LookupError("Could not find stored procedure '%s'." % name)
            sql, values = body[0], parameters(data, pos + 4 + 2 * length)
        return result(self.db.execute(sql, {key[1:]: value for key, value in values}), 0xFE)


keep = sqlite3.connect(DATABASE, uri=True)
for path in sys.argv[1:]:
    keep.executescript(open(path, encoding='utf-8').read())
socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer.daemon_threads = True
socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Client).serve_forever()

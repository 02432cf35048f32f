#!/usr/bin/env python3
"""Stand-in for SQL Server, for running DataOp's SqlHelper where no SQL Server can be had.

Listens on 127.0.0.1:1433 and speaks enough TDS 7.4 (no TLS) for Mono's System.Data.SqlClient:
PRELOGIN, LOGIN7, SQL batches, sp_executesql RPCs, transaction requests and attention.
Each statement is handed to sqlite3: one database per Initial Catalog, shared by all client
connections, each client connection with a sqlite3 connection of its own.
Not SQL Server: the SQL must be SQL that SQLite takes; strings up to 4000 characters.
Run: python3 stubs/sqlserver.py
"""
import datetime
import itertools
import os
import socketserver
import sqlite3
import struct
import tempfile

DATA_DIR = tempfile.mkdtemp(prefix="sqlserver-stub-")
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
DESCRIPTORS = itertools.count(1)


def b_varchar(text):
    raw = text.encode("utf-16-le")
    return bytes([len(raw) // 2]) + raw


def us_bytes(raw):
    return struct.pack("<H", len(raw)) + raw


def done(status=0, curcmd=0, count=0):
    return b"\xfd" + struct.pack("<HHQ", status, curcmd, count)


def envchange(kind, new, old):
    body = bytes([kind, len(new)]) + new + bytes([len(old)]) + old
    return b"\xe3" + struct.pack("<H", len(body)) + body


def error(message):
    text = message.encode("utf-16-le")
    body = struct.pack("<iBBH", 50000, 1, 16, len(text) // 2) + text + b_varchar("sqlite") + b_varchar("") + struct.pack("<i", 1)
    return b"\xaa" + struct.pack("<H", len(body)) + body


def column(values):
    """TYPE_INFO and value encoder for a result column, chosen from its values."""
    present = [v for v in values if v is not None]
    if present and all(isinstance(v, int) for v in present):
        size = 4 if all(-2**31 <= v < 2**31 for v in present) else 8
        return bytes([0x26, size]), lambda v: bytes([size]) + v.to_bytes(size, "little", signed=True)
    if present and all(isinstance(v, (int, float)) for v in present):
        return b"\x6d\x08", lambda v: b"\x08" + struct.pack("<d", v)
    if present and all(isinstance(v, bytes) for v in present):
        return b"\xa5" + struct.pack("<H", 8000), us_bytes
    return b"\xe7" + struct.pack("<H", 8000) + COLLATION, lambda v: us_bytes(str(v).encode("utf-16-le"))


def result_set(names, rows):
    columns = [column([row[i] for row in rows]) for i in range(len(names))]
    out = b"\x81" + struct.pack("<H", len(names))
    for name, (type_info, _) in zip(names, columns):
        out += struct.pack("<IH", 0, 1) + type_info + b_varchar(name)
    for row in rows:
        out += b"\xd1"
        for value, (type_info, encode) in zip(row, columns):
            null = b"\x00" if type_info[0] in (0x26, 0x6d) else b"\xff\xff"
            out += null if value is None else encode(value)
    return out


def statements(sql):
    piece = ""
    for part in sql.split(";"):
        piece += part + ";"
        if sqlite3.complete_statement(piece):
            if piece.strip(" \t\r\n;"):
                yield piece
            piece = ""
    if piece.strip(" \t\r\n;"):
        yield piece


def read_value(data, pos):
    """Reads one RPC parameter's TYPE_INFO and value; returns (value, next position)."""
    kind = data[pos]
    pos += 1
    if kind in (0xE7, 0xEF, 0xA7, 0xAF, 0xA5, 0xAD):
        maxlen, = struct.unpack_from("<H", data, pos)
        pos += 2 if kind in (0xA5, 0xAD) else 7
        if maxlen == 0xFFFF:
            total, = struct.unpack_from("<Q", data, pos)
            pos += 8
            if total == 0xFFFFFFFFFFFFFFFF:
                return None, pos
            raw = b""
            while True:
                size, = struct.unpack_from("<I", data, pos)
                raw += data[pos + 4:pos + 4 + size]
                pos += 4 + size
                if size == 0:
                    break
        else:
            size, = struct.unpack_from("<H", data, pos)
            if size == 0xFFFF:
                return None, pos + 2
            raw = data[pos + 2:pos + 2 + size]
            pos += 2 + size
        if kind in (0xE7, 0xEF):
            return raw.decode("utf-16-le"), pos
        return (raw.decode("cp1252") if kind in (0xA7, 0xAF) else raw), pos
    if kind in (0x6A, 0x6C):
        scale = data[pos + 2]
        pos += 3
    elif kind in (0x26, 0x68, 0x6D, 0x6F):
        pos += 1
    else:
        raise ValueError("parameter type 0x%02X is not supported" % kind)
    size = data[pos]
    raw = data[pos + 1:pos + 1 + size]
    pos += 1 + size
    if size == 0:
        return None, pos
    if kind == 0x26:
        return int.from_bytes(raw, "little", signed=size > 1), pos
    if kind == 0x68:
        return raw[0], pos
    if kind == 0x6D:
        return struct.unpack("<d" if size == 8 else "<f", raw)[0], pos
    if kind == 0x6F:
        days, ticks = struct.unpack("<iI", raw)
        moment = datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
        return moment.strftime("%Y-%m-%d %H:%M:%S.%f")[:-3], pos
    value = int.from_bytes(raw[1:], "little") / 10 ** scale
    return (value if raw[0] else -value), pos


class Session(socketserver.StreamRequestHandler):
    def handle(self):
        self.db = None
        self.descriptor = b""
        while True:
            message = self.read_message()
            if message is None:
                break
            kind, status, data = message
            if status & 0x08 and self.db is not None and self.db.in_transaction:
                self.db.execute("ROLLBACK")
            handler = {0x12: self.prelogin, 0x10: self.login, 0x01: self.batch,
                       0x03: self.rpc, 0x0E: self.transaction, 0x06: lambda data: done(0x20)}[kind]
            self.send(handler(data))
        if self.db is not None:
            self.db.close()

    def read_message(self):
        data = b""
        first = None
        while True:
            header = self.rfile.read(8)
            if len(header) < 8:
                return None
            kind, status, length = struct.unpack(">BBH", header[:4])
            first = status if first is None else first
            data += self.rfile.read(length - 8)
            if status & 0x01:
                return kind, first, data

    def send(self, payload):
        chunks = [payload[i:i + 4088] for i in range(0, len(payload), 4088)] or [b""]
        for number, chunk in enumerate(chunks, 1):
            last = 1 if number == len(chunks) else 0
            self.wfile.write(struct.pack(">BBHHBB", 0x04, last, len(chunk) + 8, 0, number % 256, 0) + chunk)
        self.wfile.flush()

    def prelogin(self, data):
        options = [(0x00, bytes([16, 0, 0x07, 0xD0, 0, 0])), (0x01, b"\x02"), (0x02, b"\x00"), (0x04, b"\x00")]
        offset = len(options) * 5 + 1
        header, body = b"", b""
        for token, value in options:
            header += struct.pack(">BHH", token, offset + len(body), len(value))
            body += value
        return header + b"\xff" + body

    def login(self, data):
        offset, length = struct.unpack_from("<HH", data, 68)
        catalog = data[offset:offset + length * 2].decode("utf-16-le") or "master"
        self.db = sqlite3.connect(os.path.join(DATA_DIR, catalog + ".db"), timeout=10,
                                  isolation_level=None, check_same_thread=False)
        self.db.execute("PRAGMA journal_mode=WAL")
        ack = b"\x01\x74\x00\x00\x04" + b_varchar("Microsoft SQL Server") + bytes([16, 0, 0x07, 0xD0])
        return b"\xad" + struct.pack("<H", len(ack)) + ack + envchange(7, COLLATION, b"") + done()

    def batch(self, data):
        headers, = struct.unpack_from("<I", data, 0)
        return self.run(data[headers:].decode("utf-16-le"), {})

    def rpc(self, data):
        pos, = struct.unpack_from("<I", data, 0)
        if data[pos:pos + 4] != b"\xff\xff\x0a\x00":
            return error("only sp_executesql is supported") + done(0x02)
        pos += 6
        values = []
        try:
            while pos < len(data):
                name = data[pos + 1:pos + 1 + data[pos] * 2].decode("utf-16-le")
                value, pos = read_value(data, pos + 1 + data[pos] * 2 + 1)
                values.append((name, value))
        except ValueError as e:
            return error(str(e)) + done(0x02)
        return self.run(values[0][1], {name.lstrip("@"): value for name, value in values[2:]})

    def run(self, sql, params):
        results = []
        for statement in statements(sql):
            try:
                cursor = self.db.execute(statement, params)
            except sqlite3.Error as e:
                results.append((error(str(e)), 0x02, 0, 0))
                break
            if cursor.description:
                results.append((result_set([d[0] for d in cursor.description], cursor.fetchall()), 0, 0xC1, 0))
            else:
                results.append((b"", 0x10 if cursor.rowcount >= 0 else 0, 0, max(cursor.rowcount, 0)))
        results = results or [(b"", 0, 0, 0)]
        return b"".join(tokens + done(status | (i < len(results) - 1), curcmd, count)
                        for i, (tokens, status, curcmd, count) in enumerate(results))

    def transaction(self, data):
        headers, = struct.unpack_from("<I", data, 0)
        request, = struct.unpack_from("<H", data, headers)
        command, kind = {5: ("BEGIN", 8), 7: ("COMMIT", 9), 8: ("ROLLBACK", 10)}[request]
        try:
            self.db.execute(command)
        except sqlite3.Error as e:
            return error(str(e)) + done(0x02)
        if kind == 8:
            self.descriptor = struct.pack("<Q", next(DESCRIPTORS))
            return envchange(8, self.descriptor, b"") + done()
        return envchange(kind, b"", self.descriptor) + done()


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    with Server(("127.0.0.1", 1433), Session) as server:
        print("SQL Server stand-in on 127.0.0.1:1433, data in", DATA_DIR, flush=True)
        server.serve_forever()

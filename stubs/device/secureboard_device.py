#!/usr/bin/env python3
# Stand-in for the secure USB keyboard (product string "SKM", vendor 0x046A, product 0x01A2),
# written only from the host code that talks to it (UsbHid, OpenSsl TlsStream, SecureBoardLib,
# DevicePersonalization SecureBoardDevice, KeyboardApp MainForm). It registers itself in $SECUREBOARD_HID_DIR
# for the native HID stand-in (<name>.info, <name>.sock: SOCK_SEQPACKET, one 65-byte report per
# message), speaks TLS 1.3 in HID reports (each record starts in a new report, 0xFF padding; the
# 7-byte cancel record resets the session), answers the control requests of SecureBoardLib in Packet frames
# and sends boot-keyboard reports on endpoint 1. --tcp serves the same TLS and frames on loopback.
# Pressing keys: run it again with the same --state (or --serial) and --type/--caps/--cad.
import argparse, json, os, re, signal, socket, ssl, subprocess, sys, tempfile, threading, time

HERE = os.path.dirname(os.path.abspath(__file__))
REPORT = 64
CANCEL = bytes([0xfe, 3, 3, 0, 2, 0, 0]) + b'\xff' * (REPORT - 7)
GET_FIRMWARE, SET_RUNNING, SET_CERT, SET_KEY, SET_ROOT_CA, SET_REPORT = 0xc000, 0x4100, 0x4101, 0x4102, 0x4103, 0x2101
NAMES = {GET_FIRMWARE: 'GetFirmwareVersion', SET_RUNNING: 'SetRunning', SET_CERT: 'SetUserCertificate',
         SET_KEY: 'SetUserPrivateKey', SET_ROOT_CA: 'SetUserRootCA', SET_REPORT: 'SetReport'}
# USB boot-keyboard usages from 0x04 on, US layout; '\0' marks a usage without a character.
PLAIN = 'abcdefghijklmnopqrstuvwxyz1234567890\n\x1b\b\t -=[]\\\0;\'`,./'
SHIFTED = 'ABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*()\0\0\0\0\0_+{}|\0:"~<>?'
CAPS_LOCK, DELETE, CTRL, SHIFT, ALT = 0x39, 0x4c, 0x01, 0x02, 0x04


def log(*args):
    print('device:', *args, file=sys.stderr, flush=True)


class Device:
    def __init__(self, args):
        self.dir = args.state
        self.firmware = bytes(int(p) for p in args.firmware.split('.'))
        if len(self.firmware) != 4:
            sys.exit('--firmware needs four numbers, e.g. 1.2.3.4')
        self.running = None  # the session the host switched to running
        self.cond = threading.Condition()
        os.makedirs(self.dir, exist_ok=True)
        if args.reset:
            for name in ('user.pem', 'user.key', 'rootca.sha256', 'leds'):
                if os.path.exists(self.path(name)):
                    os.remove(self.path(name))
        # A fresh device certificate signed by the factory CA, presented while no user certificate is installed.
        subprocess.run(['openssl', 'req', '-x509', '-new', '-newkey', 'ec', '-pkeyopt', 'ec_paramgen_curve:prime256v1',
                        '-nodes', '-keyout', self.path('device.key'), '-out', self.path('device.pem'), '-days', '36500',
                        '-subj', '/CN=SKM/serialNumber=' + args.serial, '-CA', os.path.join(HERE, 'factory_ca.pem'),
                        '-CAkey', os.path.join(HERE, 'factory_ca.key')], check=True, capture_output=True)

    def path(self, name):
        return os.path.join(self.dir, name)

    def write(self, name, data):
        with open(self.path(name), 'wb' if isinstance(data, bytes) else 'w') as f:
            f.write(data)

    def personalized(self):
        return os.path.exists(self.path('user.pem')) and os.path.exists(self.path('user.key'))

    def context(self):
        ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        ctx.minimum_version = ctx.maximum_version = ssl.TLSVersion.TLSv1_3
        ctx.num_tickets = 0
        ctx.set_ecdh_curve('prime256v1')
        if self.personalized():
            try:
                ctx.load_cert_chain(self.path('user.pem'), self.path('user.key'))
                return ctx
            except (ssl.SSLError, OSError) as e:
                log('installed certificate and key not usable:', e)
        ctx.load_cert_chain(self.path('device.pem'), self.path('device.key'))
        return ctx

    def set_running(self, session):
        with self.cond:
            self.running = session
            self.cond.notify_all()

    def press(self, actions):
        """Sends each action as boot-keyboard reports (press, then release) to the running session."""
        with self.cond:
            if not self.cond.wait_for(lambda: self.running, 10):
                raise Exception('the host has not switched the device to running')
            session = self.running
        for kind, text in actions:
            if kind == 'caps':
                keys = [(0, CAPS_LOCK)]
            elif kind == 'cad':
                keys = [(CTRL | ALT, DELETE)]
            else:
                keys = []
                for c in text:
                    if c != '\0' and c in PLAIN:
                        keys.append((0, 4 + PLAIN.index(c)))
                    elif c != '\0' and c in SHIFTED:
                        keys.append((SHIFT, 4 + SHIFTED.index(c)))
                    else:
                        raise Exception('no key for %r' % c)
            for mods, usage in keys:
                if self.running is not session:
                    raise Exception('the session ended')
                for report in (bytes([mods, 0, usage, 0, 0, 0, 0, 0]), bytes(8)):
                    session.packet(1, report)
                    time.sleep(0.02)


class Session:
    """One TLS session and its control requests; send() takes TLS records for the transport."""

    def __init__(self, device, send):
        self.device, self.send, self.lock = device, send, threading.RLock()
        self.reset()

    def reset(self):
        with self.lock:
            self.stop()
            self.incoming, self.outgoing = ssl.MemoryBIO(), ssl.MemoryBIO()
            self.tls = self.device.context().wrap_bio(self.incoming, self.outgoing, server_side=True)
            self.connected, self.plain, self.setup = False, b'', None

    def stop(self):
        if self.device.running is self:
            self.device.set_running(None)

    def feed(self, data):
        """Takes TLS bytes from the host; returns False when the session failed."""
        with self.lock:
            self.incoming.write(data)
            try:
                if not self.connected:
                    self.tls.do_handshake()
                    self.connected = True
                    log('TLS session up,', self.tls.cipher()[0] + ', certificate', 'user' if self.device.personalized() else 'device')
                while True:
                    data = self.tls.read(16384)
                    if not data:
                        raise ssl.SSLZeroReturnError('closed by the host')
                    self.plain += data
            except ssl.SSLWantReadError:
                pass
            except ssl.SSLError as e:
                self.flush()
                log('TLS session ended:', e.args[-1])
                self.reset()
                return False
            self.flush()
            while len(self.plain) >= 3:
                length = ((self.plain[1] & 0x7f) << 8) | self.plain[0]
                if len(self.plain) < 3 + length:
                    break
                endpoint, payload = self.plain[2] & 0x7f, self.plain[3:3 + length]
                self.plain = self.plain[3 + length:]
                if endpoint == 127 and length == 8:
                    request, value, length = payload[0] << 8 | payload[1], payload[2] | payload[3] << 8, payload[6] | payload[7] << 8
                    # Device-to-host requests (top bit) and empty ones have no data stage.
                    if request & 0x8000 or length == 0:
                        self.request(request, value, b'')
                    else:
                        self.setup = (request, value)
                elif self.setup:
                    self.request(*self.setup, payload)
                    self.setup = None
            return True

    def request(self, request, value, data):
        device, reply, ok = self.device, b'', True
        if request == GET_FIRMWARE:
            reply = device.firmware
        elif request == SET_CERT and 0 < len(data) <= 572:
            device.write('user.pem', ssl.DER_cert_to_PEM_cert(data))
        elif request == SET_KEY and len(data) == 32:
            # ECPrivateKey (RFC 5915) on prime256v1 without the public key; OpenSSL derives it.
            der = b'\x30\x31\x02\x01\x01\x04\x20' + data + b'\xa0\x0a\x06\x08\x2a\x86\x48\xce\x3d\x03\x01\x07'
            device.write('user.key', ssl.DER_cert_to_PEM_cert(der).replace('CERTIFICATE', 'EC PRIVATE KEY'))
        elif request == SET_ROOT_CA and len(data) == 32:
            device.write('rootca.sha256', ':'.join('%02X' % b for b in data) + '\n')
        elif request == SET_RUNNING and (value == 0 or device.personalized()):
            device.set_running(self if value else None)
        elif request == SET_REPORT and len(data) == 1:
            device.write('leds', '%d\n' % data[0])
        else:
            ok = False
        if request != SET_REPORT:
            log('%s(%s) %s' % (NAMES.get(request, hex(request)), value if request == SET_RUNNING else len(data),
                               'ok' if ok else 'stalled'))
        self.packet(0, reply, not ok)

    def packet(self, endpoint, data, stall=False):
        with self.lock:
            self.tls.write(bytes([len(data) & 0xff, (len(data) >> 8) | (0x80 if stall else 0), endpoint]) + data)
            self.flush()

    def flush(self):
        data = self.outgoing.read()
        if data:
            self.send(data)


def serve_hid(device, conn):
    pending = bytearray()

    def send(data):
        # Each TLS record starts in a new report and is padded with 0xFF; byte 0 is the report id.
        pending.extend(data)
        while len(pending) >= 5 and len(pending) >= 5 + (pending[3] << 8 | pending[4]):
            size = 5 + (pending[3] << 8 | pending[4])
            for i in range(0, size, REPORT):
                chunk = bytes(pending[i:min(i + REPORT, size)])
                conn.send(b'\0' + chunk + b'\xff' * (REPORT - len(chunk)))
            del pending[:size]

    session, remaining = Session(device, send), 0
    try:
        while True:
            report = conn.recv(REPORT + 1)[1:]
            if not report:
                break
            if report == CANCEL:
                session.reset()
                remaining = 0
                continue
            if remaining == 0:
                remaining = 5 + (report[3] << 8 | report[4])
            part = report[:remaining]
            remaining -= len(part)
            session.feed(part)
    except OSError as e:
        log('HID connection:', e)
    finally:
        session.stop()
        conn.close()


def accept_tcp(device, server):
    while True:
        threading.Thread(target=serve_tcp, args=(device, server.accept()[0]), daemon=True).start()


def serve_tcp(device, conn):
    session = Session(device, conn.sendall)
    try:
        while True:
            data = conn.recv(16384)
            if not data or not session.feed(data):
                break
    except OSError as e:
        log('TCP connection:', e)
    finally:
        session.stop()
        conn.close()


def serve_control(device, server):
    while True:
        conn, _ = server.accept()
        with conn:
            data = b''
            while True:
                chunk = conn.recv(4096)
                if not chunk:
                    break
                data += chunk
            try:
                device.press(json.loads(data))
                conn.sendall(b'ok\n')
            except Exception as e:
                conn.sendall(('error: %s\n' % e).encode())


def main():
    parser = argparse.ArgumentParser(description='Secure keyboard stand-in (see the comment at the top).')
    parser.add_argument('--manufacturer', default='Keyboard stand-in')
    parser.add_argument('--serial', default='0000000001')
    parser.add_argument('--firmware', default='1.0.0.0', help='four numbers, e.g. 1.2.3.4')
    parser.add_argument('--state', help='state folder (default: $TMPDIR/secureboard-device-<serial>)')
    parser.add_argument('--reset', action='store_true', help='clear the installed certificate, key, root CA and LEDs')
    parser.add_argument('--tcp', type=int, help='also serve TLS and frames on 127.0.0.1:PORT')
    parser.add_argument('--type', dest='keys', action='append', type=lambda t: ('type', t),
                        help='to a running device: type TEXT')
    parser.add_argument('--caps', dest='keys', action='append_const', const=('caps', None), help='press Caps Lock')
    parser.add_argument('--cad', dest='keys', action='append_const', const=('cad', None), help='press Ctrl+Alt+Del')
    args = parser.parse_args()
    name = re.sub(r'[^A-Za-z0-9._-]', '_', args.serial)
    args.state = args.state or os.path.join(tempfile.gettempdir(), 'secureboard-device-' + name)
    control = os.path.join(args.state, 'control.sock')

    if args.keys:
        with socket.socket(socket.AF_UNIX, socket.SOCK_STREAM) as s:
            s.connect(control)
            s.sendall(json.dumps(args.keys).encode())
            s.shutdown(socket.SHUT_WR)
            reply = s.makefile().read().strip()
        print(reply)
        sys.exit(0 if reply == 'ok' else 1)

    device = Device(args)
    folder = os.environ.get('SECUREBOARD_HID_DIR', '/tmp/secureboard-hid')
    os.makedirs(folder, exist_ok=True)
    info, sock = os.path.join(folder, name + '.info'), os.path.join(folder, name + '.sock')
    for signum in (signal.SIGTERM, signal.SIGINT):
        signal.signal(signum, lambda *_: sys.exit(0))
    created = []

    def listen(path, kind):
        if os.path.exists(path):
            os.remove(path)
        server = socket.socket(socket.AF_UNIX, kind)
        server.bind(path)
        created.append(path)
        server.listen(4)
        return server

    try:
        if args.tcp:
            threading.Thread(target=accept_tcp, args=(device, socket.create_server(('127.0.0.1', args.tcp))), daemon=True).start()
        threading.Thread(target=serve_control, args=(device, listen(control, socket.SOCK_STREAM)), daemon=True).start()
        with open(info + '.tmp', 'w') as f:
            f.write('vendor=0x046A\nproduct=0x01A2\nversion=0x0100\nmanufacturer=%s\nproduct_string=SKM\nserial=%s\n'
                    % (args.manufacturer, args.serial))
        os.rename(info + '.tmp', info)
        created.append(info)
        # The socket comes last: once it exists, the device is ready.
        server = listen(sock, socket.SOCK_SEQPACKET)
        log('ready:', sock, 'state', args.state, 'personalized' if device.personalized() else 'not personalized')
        while True:
            conn, _ = server.accept()
            serve_hid(device, conn)
    finally:
        for path in created:
            os.remove(path)


if __name__ == '__main__':
    main()

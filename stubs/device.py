#!/usr/bin/env python3
# Stand-in for one video transmitter and its console, as shared/DESIGN.md describes it; a device is
# not rebuilt. It answers discovery with a beacon and runs console commands with bash, where
# astparam and ast_send_event keep their values and events in the state folder.
#   device.py ADDRESS NAME PROGRAM_INTERFACE_ADDRESS STATE_FOLDER ROLE(y|s|n)
import os, select, socket, struct, subprocess, sys

PORT = 48689
GROUP = '225.1.0.0'
SHELL = r'''
astparam() {
  case "$1" in
    g) [ -f "$AST_STATE/$2" ] && cat "$AST_STATE/$2" && echo ;;
    s) printf '%s' "$3" > "$AST_STATE/$2" ;;
  esac
}
ast_send_event() { echo "$2" >> "$AST_STATE/events"; }
'''


def message(type_, seq, payload):
    return b'AV9z\xff\xff' + struct.pack('>HHHH', 0, seq, type_, len(payload)) + payload


def beacon(seq, name, role):
    payload = bytearray(70)
    payload[0] = ord('T')
    payload[5] = 1 | (2 if role in 'ys' else 0)
    payload[50:70] = name.encode()[:20].ljust(20, b'\0')
    return message(0x8001, seq, bytes(payload))


def run(command, state):
    events = os.path.join(state, 'events')
    start = os.path.getsize(events) if os.path.exists(events) else 0
    out = subprocess.run(['bash', '-c', SHELL + command], capture_output=True,
                         env=dict(os.environ, AST_STATE=state)).stdout
    new = b''
    if os.path.exists(events):
        with open(events, 'rb') as f:
            f.seek(start)
            new = f.read().decode()
    return out, [e[len('e_access_server:'):] for e in new.split() if e.startswith('e_access_server:')]


def main():
    address, name, interface, state, role = sys.argv[1:6]
    os.makedirs(state, exist_ok=True)
    unicast = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    unicast.bind((address, PORT))
    group = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    group.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    group.bind((GROUP, PORT))
    group.setsockopt(socket.IPPROTO_IP, socket.IP_ADD_MEMBERSHIP,
                     socket.inet_aton(GROUP) + socket.inet_aton(interface))
    while True:
        for sock in select.select([unicast, group], [], [])[0]:
            data, source = sock.recvfrom(65535)
            if len(data) < 14 or data[:4] != b'AV9z':
                continue
            reply_port, seq, type_, length = struct.unpack('>HHHH', data[6:14])
            target = (source[0], reply_port or source[1])
            if type_ == 0x0001:
                unicast.sendto(beacon(seq, name, role), target)
            elif type_ == 0x0002 and length >= 3:
                out, roles = run(data[17:14 + length].decode(), state)
                role = (roles or [role])[-1]
                if data[14] == 1:
                    unicast.sendto(message(0x8002, seq, out), target)


if __name__ == '__main__':
    main()

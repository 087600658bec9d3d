#!/usr/bin/env bash
# Test harness: starts the stand-ins of stubs/ (the web API server, the serial devices on
# pseudo-terminals), exports their settings, runs CMD, stops them and returns CMD's exit code.
#   stubs/run.sh dotnet test FigSpec.sln
# Settings exported to CMD:
#   FIGSPEC_API_URL      the web API server (read by WebAPI's GlobalApi.ServerUrl)
#   FIGSPEC_OUTBOX       folder where the server writes the verification codes it "sends"
#   FIGSPEC_HEAD_ADDRESS the pan-tilt head's address (on /dev/ttyUSB0)
#   FIGSPEC_SENSOR_SN    serial number of the VNIR sensor, hex up to 8 digits (the Zenlano SDK reports a 32-bit number; Zenlano SDK stand-in and FS2X board, on /dev/ttyUSB1)
#   FIGSPEC_BOARD_CLICK  a file: write anything into it and the FS2X board stand-in sends a click
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
[ $# -gt 0 ] || { echo "usage: stubs/run.sh CMD..." >&2; exit 2; }
# One harness at a time on this machine: the ports /dev/ttyUSBn are global.
exec 9>/tmp/figspec-harness.lock
flock 9   # children get 9>&- so no lingering build server keeps the lock
run=$(mktemp -d /tmp/figspec-run.XXXXXX)
pids=()
devices=(ttyUSB0 ttyUSB1)
stop() {
  for p in "${pids[@]}"; do kill "$p" 2>/dev/null; done
  wait 2>/dev/null
  for d in "${devices[@]}"; do rm -f "/dev/$d" "/tmp/figspec-$d"; done
  rm -rf "$run"
}
trap stop EXIT

export FIGSPEC_OUTBOX=$run/outbox FIGSPEC_BOARD_CLICK=$run/click
export FIGSPEC_HEAD_ADDRESS=${FIGSPEC_HEAD_ADDRESS:-1} FIGSPEC_SENSOR_SN=${FIGSPEC_SENSOR_SN:-2024A001}
mkdir -p "$FIGSPEC_OUTBOX"

if [ -f "$root/stubs/WebApiServer/WebApiServer.csproj" ]; then
  dotnet build -nologo -v q -c Release "$root/stubs/WebApiServer/WebApiServer.csproj" -o "$run/web" >"$run/web.log" 2>&1 9>&- || { cat "$run/web.log"; exit 1; }
  port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1",0)); print(s.getsockname()[1])')
  export FIGSPEC_API_URL=http://127.0.0.1:$port/
  dotnet "$run/web/WebApiServer.dll" "$port" "$FIGSPEC_OUTBOX" 9>&- &
  pids+=($!)
  for _ in $(seq 100); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
fi

if [ -f "$root/stubs/SerialDevices/SerialDevices.csproj" ]; then
  dotnet build -nologo -v q -c Release "$root/stubs/SerialDevices/SerialDevices.csproj" -o "$run/serial" >"$run/serial.log" 2>&1 9>&- || { cat "$run/serial.log"; exit 1; }
  for d in "${devices[@]}"; do
    rm -f "/dev/$d" "/tmp/figspec-$d"
    socat "pty,raw,echo=0,link=/dev/$d" "pty,raw,echo=0,link=/tmp/figspec-$d" 9>&- &
    pids+=($!)
  done
  for d in "${devices[@]}"; do for _ in $(seq 50); do [ -e "/tmp/figspec-$d" ] && break; sleep 0.1; done; done
  dotnet "$run/serial/SerialDevices.dll" head /tmp/figspec-ttyUSB0 "$FIGSPEC_HEAD_ADDRESS" 9>&- &
  pids+=($!)
  dotnet "$run/serial/SerialDevices.dll" board /tmp/figspec-ttyUSB1 9>&- &
  pids+=($!)
  sleep 1
fi

# CMD sees exactly the harness's ports in /sys/class/tty, so SerialPort.GetPortNames() lists them.
unshare -m bash -c 'mount -t tmpfs tty /sys/class/tty; for d in '"${devices[*]}"'; do mkdir -p /sys/class/tty/$d/device/tty; done; exec "$@"' _ "$@" 9>&-

#!/usr/bin/env bash
# Start script: lays out a stand-in agent in a temp folder, starts the tray and manager
# stand-ins, runs the diagnostic window on them, and stops the stand-ins once it closes.
# Build first (dotnet build at the root).
set -eu
root="$(cd "$(dirname "$0")/.." && pwd)"
work="$(mktemp -d)"
bin="$work/bin"
cp -r "$root/stubs/agent" "$bin"
echo "agent folder: $bin"

cc -o "$bin/Agent.Notification.Windows.exe" "$root/stubs/tray.c"
"$bin/Agent.Notification.Windows.exe" &

# Mono keeps HKLM in files under MONO_REGISTRY_PATH; the agent's service entry points at the
# stand-in agent, written with backslashes as on Windows.
key="$work/registry/LocalMachine/system/currentcontrolset/services/dranono device agent service"
mkdir -p "$key"
image="$bin/DranoNo.Agent.Windows.exe"
echo "<values><value name=\"ImagePath\" type=\"string\">${image//\//\\}</value></values>" > "$key/values.xml"

mono "$root/stubs/ManagerServer/bin/Debug/net48/ManagerServer.exe" 8085 &
server=$!
mkdir -p "$HOME/Desktop"

MONO_REGISTRY_PATH="$work/registry" MONO_IOMAP=all DIAGNOSTIC_PING_ADDRESS=127.0.0.1 \
  mono "$root/DiagnosticGui/bin/Debug/net48/DiagnosticGui.exe" || true

kill "$server" 2>/dev/null || true
pkill -f "$work/" || true

#!/usr/bin/env bash
# Starts the tray client under Mono on an Xvfb display (:99 unless DISPLAY is set), with jwm as the
# window manager whose system tray shows the client's icon. Run as root: the client shares the agent's
# database, /ArwDb/database.db. Stop it with its tray menu's Exit, or SIGTERM.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build AgentClient.csproj -v q -nologo >/dev/null
if [ -z "${DISPLAY:-}" ]; then
  export DISPLAY=:99
  Xvfb :99 -screen 0 1280x800x24 & xvfb=$!
  trap 'kill $xvfb 2>/dev/null' EXIT
  until xdpyinfo >/dev/null 2>&1 || [ -e /tmp/.X11-unix/X99 ]; do sleep 0.2; done
fi
jwm >/dev/null 2>&1 &
mono bin/AgentClient/Debug/net48/AgentClient.exe

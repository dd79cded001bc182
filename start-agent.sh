#!/usr/bin/env bash
# Starts the agent service with the stand-ins it needs: the backend (127.0.0.1:5080) and the Sigma
# engine (localhost:58380). Registry values left unset are set for this machine: URI points at the
# backend stand-in, EpId 1, ToolsPath ./tools, and Token from the stand-in's sign-in.
# Stop it with SIGTERM (kill -TERM <pid>) or Ctrl+C: the agent reports the endpoint offline, then
# the stand-ins stop.
set -euo pipefail
cd "$(dirname "$0")"
export ARW_REGISTRY_PATH="${ARW_REGISTRY_PATH:-$HOME/.arw-registry}"
export ARW_EVENTLOG_PATH="${ARW_EVENTLOG_PATH:-$HOME/.arw-eventlog}"
export PATH="$PWD/stubs/powershell:$PATH"
dotnet build AntiRansomware.sln -v q -nologo >/dev/null
key="$ARW_REGISTRY_PATH/HKEY_LOCAL_MACHINE/SOFTWARE/bridaRex/ARW"
mkdir -p "$key"
[ -f "$key/URI" ] || printf 'http://127.0.0.1:5080' > "$key/URI"
[ -f "$key/EpId" ] || printf '1' > "$key/EpId"
[ -f "$key/ToolsPath" ] || printf '%s' "$PWD/tools" > "$key/ToolsPath"
dotnet bin/Backend/Debug/net10.0/Backend.dll --urls http://127.0.0.1:5080 --data "$PWD/backend-data" & backend=$!
dotnet bin/SigmaEngine/Debug/net10.0/SigmaEngine.dll & sigma=$!
trap 'kill -TERM $sigma $backend 2>/dev/null' EXIT
until token=$(curl -sf -X POST http://127.0.0.1:5080/Auth/GetToken -H 'Content-Type: application/json' \
  -d '{"email":"user@mail.example","password":"local"}'); do sleep 0.5; done
[ -s "$key/Token" ] || printf '%s' "$token" > "$key/Token"
until (exec 3<>/dev/tcp/127.0.0.1/58380) 2>/dev/null; do sleep 0.5; done
(cd bin/AgentService/Debug/net10.0 && exec dotnet AgentService.dll) & agent=$!
trap 'kill -TERM $agent 2>/dev/null' TERM INT
wait $agent || wait $agent

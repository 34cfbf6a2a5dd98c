#!/usr/bin/env bash
# Starts the replacement API server and Azurite on 127.0.0.1, then the app through the launcher;
# stops both servers when the app ends. Arguments are the launch extras, e.g. quoteid=5.
set -euo pipefail
cd "$(dirname "$0")"
export SEVENDAYS_DATA_DIR="${SEVENDAYS_DATA_DIR:-$PWD/.data}"
API_PORT="${API_PORT:-5080}"
BLOB_PORT="${BLOB_PORT:-10000}"
mkdir -p "$SEVENDAYS_DATA_DIR/azurite"
dotnet build stubs/Launcher/Launcher.csproj -v q -nologo >/dev/null
dotnet run --no-build --project stubs/ApiServer -- --urls "http://127.0.0.1:$API_PORT" >"$SEVENDAYS_DATA_DIR/apiserver.log" 2>&1 &
API_PID=$!
node stubs/azurite/node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort "$BLOB_PORT" --location "$SEVENDAYS_DATA_DIR/azurite" --silent --skipApiVersionCheck --loose --disableTelemetry &
BLOB_PID=$!
trap 'kill $API_PID $BLOB_PID 2>/dev/null || true' EXIT
export SEVENDAYS_API_URL="http://127.0.0.1:$API_PORT/api/"
BLOB="DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;BlobEndpoint=http://127.0.0.1:$BLOB_PORT/devstoreaccount1;"
export SEVENDAYS_BLOB_BACKUPS="$BLOB" SEVENDAYS_BLOB_IMAGES="$BLOB"
export SEVENDAYS_PICTURE_URL="http://127.0.0.1:$BLOB_PORT/devstoreaccount1/images/"
for i in $(seq 1 50); do curl -s -o /dev/null "http://127.0.0.1:$API_PORT/" && curl -s -o /dev/null "http://127.0.0.1:$BLOB_PORT/" && break; sleep 0.2; done
dotnet run --no-build --project stubs/Launcher -- "$@"

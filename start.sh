#!/usr/bin/env bash
# Starts the program as its users run it: the stand-in server on 127.0.0.1:5080, then the program,
# published for win-x64, under Wine (on Xvfb unless DISPLAY is set).
# Needs once: apt-get install -y wine wine64 xvfb
set -euo pipefail
cd "$(dirname "$0")"
dotnet publish src/Speckle.Desktop.Services.csproj -c Release -r win-x64 --self-contained -o out/app
dotnet publish stubs/Converter/Converter.StandIn.csproj -c Release -r win-x64 --self-contained -o out/converter
dotnet build stubs/Server/Server.StandIn.csproj -c Release -o out/server
# The update package that the stand-in feed lists, among the files that the stand-in server serves.
dotnet publish stubs/Setup/Setup.StandIn.csproj -c Release -r win-x64 --self-contained -p:PublishSingleFile=true \
  -p:EnableCompressionInSingleFile=true -o out/server/data/feed/packages
dotnet out/server/Server.StandIn.dll --urls http://127.0.0.1:5080 &
trap 'kill $!' EXIT
export WINEDEBUG=-all
# Wine crashes the runtime when it frees dynamic methods under W^X memory mapping.
export DOTNET_EnableWriteXorExecute=0
args=(out/app/Speckle.Desktop.Services.exe --Updates:FeedUrl=http://127.0.0.1:5080/feed/)
if [ -n "${DISPLAY:-}" ]; then wine "${args[@]}"; else xvfb-run -a wine "${args[@]}"; fi

#!/usr/bin/env bash
# Builds the program, its stand-ins and the tests, then runs every test on a copy of the program's folder,
# under Xvfb with a window manager, beside a local FTP server. Extra arguments go to the xunit console runner.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build tests/SollaVan.Tests/SollaVan.Tests.csproj -nologo -v q
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
work=$(mktemp -d)
# the FTP server that the FTP exchange tests talk to: Debian's pyftpdlib on 127.0.0.1 only
export FTP_ROOT="$work/ftp" FTP_PORT=$(/usr/bin/python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
mkdir -p "$FTP_ROOT/import" "$FTP_ROOT/export"
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p "$FTP_PORT" -w -d "$FTP_ROOT" -u user -P pass >/dev/null 2>&1 &
ftp=$!
trap 'kill $ftp 2>/dev/null; rm -rf "$work"' EXIT
cp -r bin "$work/app"
rm -rf "$work/app"/*.sdf* "$work/app"/*.user.config "$work/app"/Logs "$work/app"/Temp
cp src/App.config "$work/app/SollaVan.exe.config"
mkdir -p "$work/home"
# no gdb attached to a crashed process (it can hang there)
export HOME="$work/home" MONO_IOMAP=all MONO_DEBUG=no-gdb-backtrace
xvfb-run -a -s "-screen 0 1024x768x24" bash -c '
  matchbox-window-manager -use_titlebar no >/dev/null 2>&1 & wm=$!
  sleep 1
  # the tests run in the runner'"'"'s own domain: unloading a second one finalizes every live font at once, and
  # libgdiplus was seen to fail there (double free in GdipDeleteFont) after all tests had passed
  timeout -k 30 1500 mono "$0" "$1/SollaVan.Tests.dll" -noshadow -appdomains denied -parallel none "${@:2}"; rc=$?
  kill $wm 2>/dev/null; exit $rc' "$runner" "$work/app" "$@"

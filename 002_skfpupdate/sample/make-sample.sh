#!/usr/bin/env bash
# Makes a sample install of the invoicing program with a downloaded update pending, for skfp.update.exe:
#   DIR/skfp      the install folder (skfp.update.exe, skfpShell.exe, settings, old files, UpdateFiles\...)
#   DIR/registry  Mono's registry for MONO_REGISTRY_PATH, with the App Paths key the updater writes to
# Usage: make-sample.sh DIR [BIN]   BIN holds skfp.update.exe with its DLLs, ToolStandIn.exe and UserStandIn.exe;
#        without BIN the updater and the stand-ins (stubs/updater) are built into DIR/build first.
set -euo pipefail
root=$(cd "$(dirname "$0")/../.." && pwd)
dir=$(mkdir -p "$1" && cd "$1" && pwd)
bin=${2:-}
if [ -z "$bin" ]; then
  bin=$dir/build
  for project in 002_skfpupdate/skfp.update.csproj stubs/updater/ToolStandIn/ToolStandIn.csproj stubs/updater/UserStandIn/UserStandIn.csproj; do
    dotnet build -nologo -v q "$root/$project" -o "$bin" >/dev/null
  done
fi
kp=$dir/skfp
up=$kp/UpdateFiles
rm -rf "$kp" "$dir/registry"
mkdir -p "$kp" "$up/KP/app/skfp" "$up/KP/system" "$up/KP/temp/Tool" "$up/KP/db" "$up/ZSJC" "$up/DC" \
  "$dir/registry/LocalMachine/software/microsoft/windows/currentversion/app paths/alritec.skfp.exe"

# the installed program: the updater, the main shell (a stand-in), the updater's settings and an old file
cp "$bin"/skfp.update.exe* "$bin"/UserStandIn.exe "$bin"/Microsoft.Data.Sqlite.dll "$bin"/SQLitePCLRaw.*.dll "$bin"/System.*.dll "$kp/"
cp "$bin/ToolStandIn.exe" "$kp/skfpShell.exe"
printf 'DBPath=kp.db\n' > "$kp/skfp.update.properties"
printf 'old program file\n' > "$kp/skfp.dll"

# the downloaded update
printf 'new program file\n' > "$up/KP/app/skfp/skfp.dll"
printf 'driver file\n' > "$up/KP/system/drv.inf"
cp "$bin/ToolStandIn.exe" "$up/KP/temp/Tool/tool.exe"
printf '<Configuration>\n  <runMain>1</runMain>\n  <ExecFilesBegin>\n    <Tool ignoreresult="1">ThirdSoft\\Tool\\tool.exe</Tool>\n  </ExecFilesBegin>\n</Configuration>\n' > "$up/KP/temp/UpdateDesc.xml"
printf 'create table notes(version text);\n' > "$up/KP/db/001.sql"
printf "insert into notes values('V3.2.0');\n" > "$up/KP/db/002.sql"
printf 'new zsjc file\n' > "$up/ZSJC/zsjc.dll"
cp "$bin/ToolStandIn.exe" "$up/DC/OnlineUpdate.exe"

crc() { gzip -c "$1" | tail -c8 | head -c4 | od -An -tx4 | tr -d ' \n'; }   # CRC-32 from the gzip trailer
entries() { # SECTION RELATIVEPATH...
  local section=$1 path; shift
  for path in "$@"; do
    echo "<File><FileName>${path##*\\}</FileName><RelativePath>$path</RelativePath><CRCValue>$(crc "$up/$section/${path//\\//}")</CRCValue><DownStatus>2</DownStatus></File>"
  done
}
{
  printf '\xef\xbb\xbf<?xml version="1.0" encoding="utf-8"?>\n<KPRJ>\n<DownloadStatus>2</DownloadStatus>\n'
  echo "<KP><Version>V3.2.0</Version><VerDesc>Sample update notes</VerDesc><FileList>"
  entries KP 'app\skfp\skfp.dll' 'system\drv.inf' 'temp\UpdateDesc.xml' 'temp\Tool\tool.exe' 'db\001.sql' 'db\002.sql'
  echo "</FileList></KP>"
  echo "<ZSJC><Version>2.0</Version><FileList>$(entries ZSJC 'zsjc.dll')</FileList></ZSJC>"
  echo "<DC><Version>1.1</Version><FileList>$(entries DC 'OnlineUpdate.exe')</FileList></DC>"
  echo "</KPRJ>"
} > "$up/downloadInfo.xml"
echo "sample install folder: $kp"

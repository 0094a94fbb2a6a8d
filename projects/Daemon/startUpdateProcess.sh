#!/bin/sh
# The server's update on Linux, run by 059's DaemonServerUpdater (from its copy in bin/) when the
# administrator starts the update of an uploaded package. It unpacks the files under source/ of the
# newest package in the daemon's Update folder (Update/Pilot-update_<version>.zip) beside the zip,
# where the server offers the installers to clients. Needs unzip.
dir="$(dirname "$0")/../Update"
zip=$(ls -t "$dir"/Pilot-update_*.zip 2>/dev/null | head -n 1)
if [ -z "$zip" ]; then
  echo "No update package in $dir" >&2
  exit 1
fi
tmp=$(mktemp -d "$dir/unpack.XXXXXX")
unzip -o -q "$zip" 'source/*' -d "$tmp" && cp -R "$tmp/source/." "$dir/"
rc=$?
rm -rf "$tmp"
exit $rc

#!/bin/sh
# Stand-in for a product's setup program (<Configuration>\<Configuration>.exe, an InstallShield
# setup.exe run as: /S /V"/qb! INSTALLDIR=\"<folder>\" ... /Lv* \"<log>\""). Installs the package
# beside it (<Configuration>.msi, whose ProductCode line the msi.dll stand-in then reports as
# installed) through the msiexec.exe stand-in on PATH, and writes the DirectoryUsage.xml the
# product leaves in INSTALLDIR. Each <Configuration>.exe links here. Exits 0.
dir=$(dirname "$0")
STUB_LOG=${STUB_LOG:-${TMPDIR:-/tmp}/obrefen-stubs.log}
printf '%s %s\n' "${0##*/}" "$*" >> "$STUB_LOG"
msiexec.exe /i "$dir/$(basename "$0" .exe).msi"
installdir=$(printf '%s\n' "$*" | sed -n 's/.*INSTALLDIR=\\*"\([^"]*\)".*/\1/p' | sed 's/\\*$//' | tr '\\' /)
if [ -n "$installdir" ]; then
  mkdir -p "$installdir" && printf '<?xml version="1.0"?>\r\n<DirectoryUsage />\r\n' > "$installdir/DirectoryUsage.xml"
fi
exit 0

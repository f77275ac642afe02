#!/bin/sh
# Stand-in for a product's setup program (<Configuration>\<Configuration>.exe, an InstallShield
# setup.exe run as: /S /V"/qb! INSTALLDIR=\"<folder>\" ... /Lv* \"<log>\""). Installs the package
# beside it (<Configuration>.msi, whose ProductCode line the msi.dll stand-in then reports as
# installed, and whose Services line it registers) through the msiexec.exe stand-in on PATH, and
# leaves in INSTALLDIR what the installer then reads and runs: DirectoryUsage.xml, and TemplateUtil.exe
# and PDFN\Profiles\ConfigureCCProf.exe (copies of program.sh). Each <Configuration>.exe links here.
# Exits 0.
dir=$(dirname "$0")
STUB_LOG=${STUB_LOG:-${TMPDIR:-/tmp}/obrefen-stubs.log}
printf '%s %s\n' "${0##*/}" "$*" >> "$STUB_LOG"
msiexec.exe /i "$dir/$(basename "$0" .exe).msi"
installdir=$(printf '%s\n' "$*" | sed -n 's/.*INSTALLDIR=\\*"\([^"]*\)".*/\1/p' | sed 's/\\*$//' | tr '\\' /)
if [ -n "$installdir" ]; then
  mkdir -p "$installdir/PDFN/Profiles" && printf '<?xml version="1.0"?>\r\n<DirectoryUsage />\r\n' > "$installdir/DirectoryUsage.xml"
  for program in TemplateUtil.exe PDFN/Profiles/ConfigureCCProf.exe; do cp "$dir/../program.sh" "$installdir/$program"; done
fi
exit 0

#!/bin/sh
# Stand-in for the setup programs on the install media that the installer runs and whose work has
# no counterpart here (Support\vcredist_x86-*.exe, Support\AuthorizationService\AS_install.exe,
# Support\CommonPrinter\CPA_install.exe and CPS_install.exe, Support\SqlExpress\SQLEXPR_x64_ENU.exe):
# each name links here. setup.sh also copies it into the install folder for the product's own programs
# the installer runs (TemplateUtil.exe, PDFN\Profiles\ConfigureCCProf.exe). Logs its name and
# arguments to $STUB_LOG and exits 0.
STUB_LOG=${STUB_LOG:-${TMPDIR:-/tmp}/obrefen-stubs.log}
printf '%s %s\n' "${0##*/}" "$*" >> "$STUB_LOG"
exit 0

#!/bin/bash
# Stand-in for the printer: starts CUPS and adds a cups-pdf queue named PDF as the default
# printer. Every page printed on it lands as a PDF in $HOME/PDF.
set -e
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 30); do lpstat -r >/dev/null 2>&1 && break; sleep 1; done
lpadmin -p PDF -v cups-pdf:/ -E -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF

#!/bin/sh
# The receipt printer for rendarix's tests and tries: starts CUPS when it is not running and
# adds the queue EPSON_TM_T20 (the code picks the page layout by printer name) on the CUPS-PDF
# backend of Debian's printer-driver-cups-pdf: each job printed to it lands as a PDF file in ~/PDF
# of the user who printed (Out ${HOME}/PDF in /etc/cups/cups-pdf.conf). Needs root. Prints the
# queue's name. Usage: sh stubs/impressora.sh
set -e
fila=EPSON_TM_T20
lpstat -r 2>/dev/null | grep -q 'scheduler is running' || /usr/sbin/cupsd
for i in $(seq 50); do lpstat -r 2>/dev/null | grep -q 'scheduler is running' && break; sleep 0.2; done
lpstat -p "$fila" >/dev/null 2>&1 || lpadmin -p "$fila" -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_noopt.ppd 2>/dev/null
echo "$fila"

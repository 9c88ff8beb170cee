:; # Stand-in for an update package (an installer run as: <package> /VERYSILENT ... /DIR="<folder>"), for sh and cmd:
:; # records its arguments in the folder and puts a file there.
:; for a; do d="${a#/DIR=}"; done; echo "$@" > "$d/setup-arguments.txt" && echo "$0" > "$d/payload.txt"; exit
@echo off
for %%a in (%*) do set "d=%%~a"
echo %*> "%d%\setup-arguments.txt"
echo %~f0> "%d%\payload.txt"

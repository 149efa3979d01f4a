#!/bin/bash
# Starts Test_RKCC from its output folder, the serial-device stand-ins (stubs/) linked there first:
# the Omron encoder on COM3 and the DE5240 dispenser on COM4, as the shipped configurations name them.
# A stand-in takes its console commands from a pipe beside the program, e.g.
#   echo insert > Test_RKCC/bin/Debug/DE5240.cmd
set -e
cd "$(dirname "$0")"
dotnet build RoomKeyCard.slnx
make -C stubs/PtyShim
cd Test_RKCC/bin/Debug
export LANG=en_US.UTF-8
rm -f Omron.cmd DE5240.cmd
mkfifo Omron.cmd DE5240.cmd
trap 'kill $(jobs -p) 2>/dev/null' EXIT
mono ../../../stubs/OmronDevice/bin/Debug/OmronDevice.exe --port 3 <> Omron.cmd &
mono ../../../stubs/DE5240Device/bin/Debug/DE5240Device.exe --port 4 <> DE5240.cmd &
RUN=
if [ -z "$DISPLAY" ]; then RUN="xvfb-run -a"; fi
LD_PRELOAD=$PWD/../../../stubs/PtyShim/libptyshim.so $RUN mono Test_RKCC.exe

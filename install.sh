#!/usr/bin/env bash
# Installs what a clean Debian 12 machine lacks to build, run and test the project (run as root).
set -e
apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth libgdiplus gcc libx11-6 libxtst6 openssl python3 xdotool

#!/bin/sh
# Puts the macOS host stand-ins in place (as root, from the repository root, after "dotnet build Sync.sln"):
# /usr/sbin/installer, /usr/bin/open (replaces Debian's link to run-mailcap), the updater's app bundle
# /Applications/Sync.app/Contents/Resources/Sync-Updater.app that the updater copies and starts for the hand-off, and
# the mono runtime as the app bundle's executable /Applications/Sync.app/Contents/MacOS/Sync (a copy, not a link: a
# process is named after the file it runs), so that a tray started through it is the process "Sync" that the updater
# looks for.
set -e
here=$(dirname "$0")
install -m 755 "$here/installer" /usr/sbin/installer
install -m 755 "$here/open" /usr/bin/open
install -m 755 "$here/pluginkit" /usr/bin/pluginkit
bundle=/Applications/Sync.app/Contents/Resources/Sync-Updater.app/Contents
mkdir -p "$bundle/MacOS" "$bundle/MonoBundle"
cp -r 002_SyncDesktopMacUpdater/bin/Debug/net48/. "$bundle/MonoBundle/"
install -m 755 "$here/Sync-Updater" "$bundle/MacOS/Sync-Updater"
install -D -m 755 "$(readlink -f "$(command -v mono)")" /Applications/Sync.app/Contents/MacOS/Sync

#!/bin/sh
# Puts the macOS host stand-ins in place (as root, from the repository root, after "dotnet build Sync.sln"):
# /usr/sbin/installer, /usr/bin/open (replaces Debian's link to run-mailcap), and the updater's app bundle
# /Applications/Sync.app/Contents/Resources/Sync-Updater.app that the updater copies and starts for the hand-off.
set -e
here=$(dirname "$0")
install -m 755 "$here/installer" /usr/sbin/installer
install -m 755 "$here/open" /usr/bin/open
install -m 755 "$here/pluginkit" /usr/bin/pluginkit
bundle=/Applications/Sync.app/Contents/Resources/Sync-Updater.app/Contents
mkdir -p "$bundle/MacOS" "$bundle/MonoBundle"
cp -r 002_SyncDesktopMacUpdater/bin/Debug/net48/. "$bundle/MonoBundle/"
install -m 755 "$here/Sync-Updater" "$bundle/MacOS/Sync-Updater"

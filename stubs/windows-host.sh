#!/usr/bin/env bash
# Stand-in for a Windows host: seeds Mono's registry (/etc/mono/registry), which plays the Windows
# registry here, as a Windows 10 machine with .NET Framework 4.8.
#   stubs/windows-host.sh                 Windows 10 with .NET 4.8 (Release 528040)
#   stubs/windows-host.sh --without-dotnet  Windows 10, .NET 4.5+ left out
#   stubs/windows-host.sh --clear         removes what this script seeds (an unsupported machine)
set -euo pipefail
mode="${1:-}"
case "$mode" in ""|--without-dotnet|--clear) ;; *) echo "usage: $0 [--without-dotnet|--clear]" >&2; exit 2 ;; esac

seed_os='var os = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
os.SetValue("CurrentMajorVersionNumber", 10, Microsoft.Win32.RegistryValueKind.DWord);
os.SetValue("CurrentMinorVersionNumber", 0, Microsoft.Win32.RegistryValueKind.DWord);
os.SetValue("CurrentVersion", "6.3");
os.SetValue("ProductName", "Windows 10 Pro");
os.Close();'
seed_dotnet='var net = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
net.SetValue("Release", 528040, Microsoft.Win32.RegistryValueKind.DWord);
net.Close();'
drop_os='Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false);'
drop_dotnet='Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", false);'

case "$mode" in
  "") script="$seed_os $seed_dotnet" ;;
  --without-dotnet) script="$seed_os $drop_dotnet" ;;
  --clear) script="$drop_os $drop_dotnet" ;;
esac
csharp -e "$script"

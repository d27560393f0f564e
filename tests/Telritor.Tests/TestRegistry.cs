using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Xunit;

// Mono's registry and the daily log are shared by every test, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telritor.Tests
{
    /// <summary>
    /// Sets or removes HKLM values in Mono's registry for one test and puts back what was there
    /// before when disposed, so a machine seeded by stubs/windows-host.sh stays seeded.
    /// </summary>
    internal sealed class TestRegistry : IDisposable
    {
        private readonly List<Tuple<string, string, object, RegistryValueKind>> mPrevious = new List<Tuple<string, string, object, RegistryValueKind>>();

        public TestRegistry Set(string key, string name, object value)
        {
            using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(key))
            {
                Remember(regKey, key, name);
                regKey.SetValue(name, value, value is int ? RegistryValueKind.DWord : RegistryValueKind.String);
            }
            return this;
        }

        /// <summary>
        /// Removes the key with its subkeys; only the key's own values are put back.
        /// </summary>
        public TestRegistry Remove(string key)
        {
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key))
            {
                if (regKey == null)
                {
                    return this;
                }
                foreach (string name in regKey.GetValueNames())
                {
                    Remember(regKey, key, name);
                }
            }
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            return this;
        }

        private void Remember(RegistryKey regKey, string key, string name)
        {
            object value = regKey.GetValue(name);
            mPrevious.Add(Tuple.Create(key, name, value, value == null ? RegistryValueKind.Unknown : regKey.GetValueKind(name)));
        }

        public void Dispose()
        {
            for (int i = mPrevious.Count - 1; i >= 0; i--)
            {
                var previous = mPrevious[i];
                using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(previous.Item1))
                {
                    if (previous.Item3 == null)
                    {
                        regKey.DeleteValue(previous.Item2, false);
                    }
                    else
                    {
                        regKey.SetValue(previous.Item2, previous.Item3, previous.Item4);
                    }
                }
            }
        }
    }
}

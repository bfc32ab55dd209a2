using System;
using Microsoft.Win32;

namespace GetResource.Update
{
    class RegistryLocalMachineSoftware
    {
        public RegistryLocalMachineSoftware()
        {
        }
        public static RegistryKey GetRegistryKey()
        {
            return Registry.LocalMachine;
        }
        public static RegistryKey GetRegistryKey(string ItemName)
        {
            return Registry.LocalMachine.OpenSubKey(ItemName);
        }
        public static object GetObjectValue(string ItemName, string KeyName)
        {
            RegistryKey key = GetRegistryKey(ItemName);
            object Value = key.GetValue(KeyName);
            key.Close();

            return Value;

        }
        public static int GetIntValue(string ItemName, string KeyName)
        {
            return Convert.ToInt32(GetObjectValue(ItemName, KeyName));
        }
        public static string GetStringValue(string ItemName, string KeyName)
        {
            return GetObjectValue(ItemName, KeyName).ToString();
        }

        public static void SetKeyValue(string ItemName, string KeyName, object Value)
        {
            try
            {
                RegistryKey key = GetRegistryKey().OpenSubKey(ItemName, true);
                key.SetValue(KeyName, Value);
                key.Close();
            }
            catch (Exception e)
            {
                string s = e.Message;//调试使用
            }
        }
        public static void DeleteRegistryKey(string ItemName, string KeyName)
        {
            RegistryKey key = GetRegistryKey().OpenSubKey(ItemName, true);
            key.DeleteSubKey(KeyName);
            key.Close();
        }
    }
}

/*
 * Provides a base class that moves each test into a fresh temporary directory. It uses that class
 * to check that three settings types round-trip through SaveSetting and ReadValue. The round-trip
 * test works by reflection over each type's public instance fields. It first checks that ReadValue
 * returns false with no file and leaves the defaults intact. It then fills every field with a
 * distinct value, saves, and compares a newly loaded instance field by field.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Xunit;

namespace RenneVel.Tests
{
    /// <summary>
    /// Runs a test in an empty current directory, where the code keeps its files, and restores it.
    /// </summary>
    public abstract class InTempDirectory : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps repeated or parallel tests from sharing a directory.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "rv-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body changes the current directory, so
        /// this captures the directory to restore.
        /// </summary>
        private readonly string oldDir = Environment.CurrentDirectory;

        protected InTempDirectory()
        {
            Directory.CreateDirectory(Dir);
            Environment.CurrentDirectory = Dir;
        }

        public void Dispose()
        {
            // The old directory is restored first, because the temporary one is deleted next and
            // is still current until then.
            Environment.CurrentDirectory = oldDir;
            Directory.Delete(Dir, true);
        }
    }

    // Station settings saved, then loaded by a fresh instance.
    public class SettingsTests : InTempDirectory
    {
        [Theory]
        [InlineData(typeof(LAM2Common.LAM2TestValue))]
        [InlineData(typeof(PCBATestValue))]
        [InlineData(typeof(RFTestValue))]
        public void SettingsComeBackAfterSave(Type type)
        {
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            MethodInfo read = type.GetMethod("ReadValue");

            // No file yet: false, and the defaults stay.
            object missing = Activator.CreateInstance(type);
            Assert.False((bool)read.Invoke(missing, null));
            // A fresh default instance is the expected side, so any field ReadValue changed while
            // failing shows up as a mismatch.
            AssertSame(fields, Activator.CreateInstance(type), missing);
            // The default flash layout puts App1 after App0's data.
            if (missing is LAM2Common.LAM2TestValue lam2)
            {
                Assert.Equal(lam2.App0Data_BaseAddr + lam2.App0Data_Size, lam2.App1Params_BaseAddr);
            }

            // Every field gets its own value, so a field written or read in the wrong place shows.
            object saved = Activator.CreateInstance(type);
            int n = 0;
            foreach (FieldInfo f in fields)
            {
                // FileName keeps its default, so the saved instance and the freshly made loaded
                // one use the same file.
                if (f.Name == "FileName")
                {
                    continue;
                }
                n++;
                object v = f.GetValue(saved);
                if (v is Array)
                {
                    Array a = (Array)v;
                    for (int j = 0; j < a.Length; j++)
                    {
                        // Array elements get n*10+j before the offset in Value. For example,
                        // element j = 2 of the fourth field gets 42, which becomes 342.
                        a.SetValue(Value(a.GetType().GetElementType(), n * 10 + j), j);
                    }
                }
                else
                {
                    // Strings get "v" plus the field's running index, for example "v3".
                    f.SetValue(saved, f.FieldType == typeof(string) ? "v" + n : Value(f.FieldType, n));
                }
            }
            type.GetMethod("SaveSetting").Invoke(saved, null);

            object loaded = Activator.CreateInstance(type);
            Assert.True((bool)read.Invoke(loaded, null));
            AssertSame(fields, saved, loaded);
        }

        private static object Value(Type t, int x)
        {
            if (t == typeof(bool))
            {
                return true;
            }
            // Bytes map into 200..249 to stay in range, and other types get x + 300. The added
            // 0.25 stays for floating types: x = 4 gives 304.25 as a double. Convert.ChangeType
            // rounds it for integer types: 304 for an int, and 204 for a byte.
            return Convert.ChangeType((t == typeof(byte) ? x % 50 + 200 : x + 300) + 0.25, t);
        }

        private static void AssertSame(FieldInfo[] fields, object expected, object actual)
        {
            foreach (FieldInfo f in fields)
            {
                // StructuralEqualityComparer compares arrays element by element; the field name is
                // the failure message.
                Assert.True(StructuralComparisons.StructuralEqualityComparer.Equals(f.GetValue(expected), f.GetValue(actual)), f.Name);
            }
        }
    }
}

/*
 * Static helpers for a WPF desktop app: printing and validating controls, building a machine code
 * from disk serials, hashing, GZip and AES packing of bytes and files, daily scheduled callbacks,
 * base-26 letter codes, and file and image utilities. Shared static members are the msg instance
 * used for error dialogs and the size fields read by the random-string and password-hash routines.
 * CompressEncrypt and DecompressDecrypt must be given the same password, because both rebuild the
 * key and IV through DeriveKey. IsVaildated relies on IsNumeric, IsDate and IsEmail, and
 * StartCronJob relies on InvokeIfRequired to reach the UI thread.
 */
namespace Privemex.Framework;

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading.Tasks;

using Font = System.Drawing.Font;

/// <summary>
/// Declared static so that InvokeIfRequired can be an extension method on Dispatcher.
/// </summary>
public static class Engines
{
    /// <summary>
    /// Character pool for GetRandomString; each output character is picked from these 26 letters by
    /// a random index.
    /// </summary>
    private const string Alphabet = "abcdefghijklmnopqrstuvwyxz";
    private const int KeySize = 32;
    private const int IvSize = 16;
    /// <summary>
    /// Shared dialog helper that DecompressFile and IsVaildated use to report problems to the user.
    /// </summary>
    private static IdeaMessage msg = new IdeaMessage();
    /// <summary>
    /// Win32 volume query used by GetHddVolumeSerial; it returns zero on failure and writes the
    /// volume serial into the ref argument.
    /// </summary>
    [DllImport("kernel32.dll")]
    private static extern long GetVolumeInformation(
    string PathName,
    StringBuilder VolumeNameBuffer,
    UInt32 VolumeNameSize,
    ref UInt32 VolumeSerialNumber,
    ref UInt32 MaximumComponentLength,
    ref UInt32 FileSystemFlags,
    StringBuilder FileSystemNameBuffer,
    UInt32 FileSystemNameSize);

    /// <summary>
    /// Prints the element on the named queue, scaled uniformly so it fits the printable area.
    /// Example: a printable area of 720x960 for an element of 360x600 gives min(2.0, 1.6) = 1.6.
    /// Elements that are not FrameworkElements return without printing.
    /// </summary>
    public static void PrintUIElemnt(UIElement elemnt, string printername)
    {
        PrintDialog printDialog = new PrintDialog();
        // Binds the dialog to a queue on the local print server by name, so no dialog is shown to
        // the user.
        var pq = new System.Printing.PrintQueue(new System.Printing.PrintServer(), printername);
        printDialog.PrintQueue = pq;
        
        FrameworkElement page = elemnt as FrameworkElement;
        if (page == null)
        {
            return;
        }
        Transform originalRender = page.LayoutTransform;
        System.Printing.PrintCapabilities capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);
        double scale = Math.Min(capabilities.PageImageableArea.ExtentWidth / page.ActualWidth,
                        capabilities.PageImageableArea.ExtentHeight / page.ActualHeight);
        // The page is measured and arranged again under the new transform before PrintVisual, so
        // the printed layout reflects the scale. The original LayoutTransform is restored after
        // printing.
        page.LayoutTransform = new ScaleTransform(scale, scale);
        Size sz = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
        page.Measure(sz);
        page.Arrange(new Rect(new Point(capabilities.PageImageableArea.OriginWidth, capabilities.PageImageableArea.OriginHeight), sz));
        printDialog.PrintVisual(elemnt, "My Print");
        page.LayoutTransform = originalRender;
    }
    public static bool IsFileInUse(IOException ex)
    {
        // The low 16 bits of the HRESULT carry the Win32 error code; 32 and 33 are the
        // sharing-violation and lock-violation codes, which are raised when another process holds
        // the file.
        int errorCode = Marshal.GetHRForException(ex) & ((1 << 16) - 1);
        return errorCode == 32 || errorCode == 33;
    }
    public static bool IsNumeric(string Expression)
    {
        // NumberStyles.Any with the invariant culture accepts signs, thousands separators and
        // exponents. So "1,234.5" counts as numeric, and "1,5" is read as 15; null returns false.
        return double.TryParse(Expression, System.Globalization.NumberStyles.Any, NumberFormatInfo.InvariantInfo, out _);
    }
    public static bool IsDate(string anyString)
    {
        // any string but we want a string that looks like a date
        if (anyString == null) anyString = "";
        // Strings shorter than ten characters are rejected before parsing, so "06/11/2001" is
        // parsed but "6/1/2001" is not. Parsing uses the current culture, and the year must fall
        // between 2000 and 3000 inclusive.
        if (anyString.Length >= 10) // at least 6/11/2001
        {
            try
            {
                DateTime dt = DateTime.Parse(anyString);
                if (dt.Year < 2000 || dt.Year > 3000) return false;
                return true; // value is a date
            }
            catch
            {
                return false;
            }
        }
        else return false;
    }
    public static bool IsEmail(string emailAddress)
    {
        // The local part may be quoted, or may be dot-separated with no leading, trailing or
        // doubled dot. The domain must start and end with a letter or digit and end in an
        // alphabetic label of at least two letters. Matching ignores case.
        Regex regex = new Regex(@"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$", RegexOptions.IgnoreCase);
        return regex.IsMatch(emailAddress);
    }

    /// <summary>
    /// Rounds Amount to a multiple of ToFraction, upward by default or downward when IsIncrease is
    /// false; a zero step returns Amount unchanged. Example with step 0.25: 1.1 gives 4.4 + 0.999 =
    /// 5.399, floored to 5, which is 1.25, while 1.0 stays 1.0. Downward gives floor(4.4) = 4,
    /// which is 1.0. A value less than 0.001 of a step above a multiple is not rounded up.
    /// </summary>
    public static double Fix(double Amount, double ToFraction = 0.25, bool IsIncrease = true)
    {
        if (ToFraction == 0) return Amount;
        return Math.Floor(Amount / ToFraction + (IsIncrease == true ? 0.999 : 0)) * ToFraction;
    }

    public static string MoneyString(double value)
    {
        return "";
    }

    #region Machine
    public static string GetGuid()
    {
        return Guid.NewGuid().ToString();
    }

    public static string GetGuidShort()
    {
        // Base64 of the 16 GUID bytes is 24 characters ending in "=="; dropping '/', '+' and '='
        // leaves at most 22 characters.
        var enc = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        return Regex.Replace(enc, "[/+=]", "");
    }
    /// <summary>
    /// Builds a five-character machine code from the C: drive. It uses the physical disk serial
    /// from WMI, or the volume serial in hex when that is empty.
    /// </summary>
    public static string GetMachineID()
    {
        string Result = GetHddFirmwareSerial("c:").Trim();
        if (Result.Length == 0)
        {
            //we no firmware, so we get the serial
            Result = GetHddVolumeSerial("c:").Trim();
        }
        // Fixed prefixes are stripped first, then '-' and '_' become '2' and '4'. Because the
        // digit-to-letter swap runs after that, those two characters end up as 'S' and 'M'.
        Result = Result.Replace("WMA", "").Replace("WD-WCA", "").Replace("WD-", "").Replace('-', '2').Replace('_', '4');
        Result = Result.Replace("0", "H").Replace("1", "E").Replace("2", "S").Replace("3", "A").
                        Replace("4", "M").Replace("5", "I").Replace("6", "B").Replace("7", "R").
                        Replace("8", "D").Replace("9", "U");
        // Keeps the first two and the last three characters; the code needs at least three
        // characters or Substring throws. Example: the volume serial 1A2B3C4D becomes EASBACMD
        // after the swaps, then EACMD.
        Result = Result.Substring(0, 2) + Result.Substring(Result.Length - 3, 3);
        return Result;
    }
    /// <summary>
    /// Follows WMI associations from the logical disk to its partitions, then from each partition
    /// to its physical drive, and returns the SerialNumber of the first drive found. A WMI error or
    /// an empty association yields an empty string.
    /// </summary>
    private static string GetHddFirmwareSerial(string driveLetter)
    {
        string _path = $"ASSOCIATORS OF {{Win32_LogicalDisk.DeviceID='{driveLetter}'}} WHERE ResultClass=Win32_DiskPartition";

        try
        {
            using (var searcher = new ManagementObjectSearcher(_path))
            {
                foreach (var queryObj in searcher.Get())
                {
                    using (var searcher1 = new ManagementObjectSearcher($"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{queryObj["DeviceID"]}'}} WHERE ResultClass=Win32_DiskDrive"))
                    {
                        foreach (var queryObj1 in searcher1.Get())
                        {
                            return (string)queryObj1["SerialNumber"];
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            return "";
        }
        return "";
    }
    private static string GetHddVolumeSerial(string DriveLetter)
    {
        // Accepts "c:" or "c" and rebuilds either as "c:\", the root-path form
        // GetVolumeInformation expects.
        DriveLetter = DriveLetter.Substring(0, 1) + ":\\";
        UInt32 serialNum = 0;
        UInt32 serialNumReserved = 0;
        StringBuilder volumeName = new StringBuilder(256);
        UInt32 fileSystemFlags = 0;
        StringBuilder fileSystem = new StringBuilder(256);
        if (GetVolumeInformation(DriveLetter, volumeName, (UInt32)volumeName.Capacity,
            ref serialNum, ref serialNumReserved,
            ref fileSystemFlags, fileSystem, (UInt32)fileSystem.Capacity) == 0)
        {
            return "";
        }
        // Formats the 32-bit serial as uppercase hex without leading zeros, so 0x0012AB34 becomes
        // "12AB34".
        return Convert.ToString(serialNum.ToString("X"));
    }
    #endregion
    /// <summary>
    /// Creates a new Random on each call and fills size characters from Alphabet. Size 0 gives an
    /// empty string, and a negative size throws when the array is allocated.
    /// </summary>
    public static string GetRandomString(int size)
    {
        var random = new Random();
        var buffer = new char[size];

        for (var i = 0; i < size; i++)
        {
            buffer[i] = Alphabet[random.Next(Alphabet.Length)];
        }

        return new string(buffer);
    }
    /// <summary>
    /// The upper bound is exclusive, so (1, 6) returns 1 to 5. Equal bounds return lower, and lower
    /// greater than upper throws ArgumentOutOfRangeException.
    /// </summary>
    public static int GetRandomNumber(int lower, int upper)
    {
        var random = new Random();
        return random.Next(lower, upper);
    }
    /// <summary>
    /// Returns the SHA-256 of the UTF-8 bytes as 64 lowercase hex characters, two per byte through
    /// the "x2" format.
    /// </summary>
    public static string GetSha256Hash(string rawData)
    {
        using (SHA256 sha256Hash = SHA256.Create())
        {
            // Compute the hash of the given string
            byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

            // Convert the byte array to string format
            var builder = new StringBuilder();

            for (int i = 0; i < bytes.Length; i++)
            {
                builder.Append(bytes[i].ToString("x2"));
            }
            return builder.ToString();
        }
    }
    /// <summary>
    /// Hashes the file's contents, not its path, reading it as a stream; the result is 32 lowercase
    /// hex characters.
    /// </summary>
    public static string GetMD5(string filePath)
    {
        using (var md5 = MD5.Create())
        {
            using (var stream = File.OpenRead(filePath))
            {
                var hash = md5.ComputeHash(stream);

                var builder = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    builder.Append(hash[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }

    /// <summary>
    /// True when the current token is in the Administrators role. Under UAC, a session that is not
    /// elevated reports false even for an admin account.
    /// </summary>
    public static bool IsRunAsAdmin()
    {
        var identity = WindowsIdentity.GetCurrent();
        var principal = new WindowsPrincipal(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    /// <summary>
    /// Relaunches the entry assembly with the shell "runas" verb, which requests elevation, and
    /// blocks the caller until that process exits. Arguments are joined with single spaces and no
    /// quoting, so an argument containing spaces arrives as several. If the user declines the
    /// elevation prompt, Start throws.
    /// </summary>
    public static void ElevatePrivilege(string[] args = null)
    {
        var arguments = "";
        if (args != null)
        {
            arguments = string.Join(" ", args);
        }

        var startInfo = new ProcessStartInfo(
            Assembly.GetEntryAssembly().Location,
            arguments)
        {
            UseShellExecute = true,
            Verb = "runas"
        };

        var process = new Process()
        {
            EnableRaisingEvents = true,
            StartInfo = startInfo,
        };

        process.Start();
        process.WaitForExit();
    }
    /// <summary>
    /// Runs action synchronously when already on the dispatcher's thread. Otherwise it queues the
    /// action at the given priority and returns at once, so the caller cannot assume the action has
    /// run.
    /// </summary>
    public static void InvokeIfRequired(this Dispatcher dispatcher, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
    {
        if (System.Threading.Thread.CurrentThread == dispatcher.Thread)
        {
            action();
        }
        else
        {
            dispatcher.BeginInvoke(priority, (Action)(() => { action(); }));
        }
    }

    /// <summary>
    /// Reports whether a debugger is attached; Decompress uses it to decide whether to show error
    /// details.
    /// </summary>
    public static bool IsRunningInIde { get { return Debugger.IsAttached; } }

    /// <summary>
    /// Runs action at the next occurrence of hour:minute:second local time, then reschedules itself
    /// after every run, so it repeats daily while the process lives. There is no returned handle,
    /// so the job cannot be cancelled.
    /// </summary>
    public static void StartCronJob(
        int hour,
        int minute,
        int second,
        Action action,
        bool actionRequireUI)
    {
        var now = DateTime.Now;
        // hour must be 0-23 and minute and second 0-59, otherwise the DateTime constructor throws.
        var planned = new DateTime(now.Year, now.Month, now.Day,
                                    hour, minute, second, DateTimeKind.Unspecified);
        // A time already passed today moves to tomorrow: at 14:00, a 09:30 job waits 19.5 hours,
        // which is 70,200,000 ms.
        if (now > planned) planned = planned.AddDays(1);

        double interval = (planned - DateTime.Now).TotalMilliseconds;

        var timer = new System.Timers.Timer(interval);
        // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why actions that
        // touch the UI go through the dispatcher.
        timer.Elapsed += (s1, e1) =>
        {
            if (actionRequireUI)
            {
                Application.Current.Dispatcher.InvokeIfRequired(() =>
                    {
                        action();
                    }, DispatcherPriority.Normal);
            }
            else
            {
                action();
            }
            // Stopping before rescheduling keeps this auto-resetting timer from firing again after
            // the same interval alongside the new timer that the recursive call creates.
            timer.Stop();
            StartCronJob(hour, minute, second, action, actionRequireUI);
        };
        timer.Start();
    }

    /// <summary>
    /// Task-returning variant with the same scheduling. It returns only the first timer; each later
    /// run uses a new timer created by the recursive call. With actionRequireUI the task is started
    /// on the dispatcher and not awaited, so rescheduling happens at once. Otherwise the handler
    /// awaits the task before rescheduling.
    /// </summary>
    public static System.Timers.Timer StartCronJob(
        int hour,
        int minute,
        int second,
        Func<Task> action,
        bool actionRequireUI)
    {
        var now = DateTime.Now;
        var planned = new DateTime(now.Year, now.Month, now.Day,
                                    hour, minute, second, DateTimeKind.Unspecified);
        if (now > planned) planned = planned.AddDays(1);

        double interval = (planned - DateTime.Now).TotalMilliseconds;
        var timer = new System.Timers.Timer(interval);
        timer.Elapsed += async (s1, e1) =>
        {
            if (actionRequireUI)
            {
                Application.Current.Dispatcher.InvokeIfRequired(() =>
                    {
                        action();
                    }, DispatcherPriority.Normal);
            }
            else
            {
                await action();
            }
            timer.Stop();
            StartCronJob(hour, minute, second, action, actionRequireUI);
        };
        timer.Start();

        return timer;
    }

    public static bool IsRegexMatchExists(string InputString, string Pattern)
    {
        // Case-insensitive search anywhere in the input. Pattern is a regex, so characters such as
        // '.' or '(' need escaping to match literally.
        return Regex.IsMatch(InputString, Pattern, RegexOptions.IgnoreCase);
    }
    public static string RegexReplace(string startingText, string regexPattern, string replacementText)
    {
        // Case-sensitive, unlike IsRegexMatchExists; replacementText may use group references such
        // as $1.
        return Regex.Replace(startingText, regexPattern, replacementText);
    }
    /// <summary>
    /// Inflates a GZip file into DestinationFilePath in 1 KB chunks and overwrites that file;
    /// failures are shown through msg and return false. The destination is created before
    /// decompression starts, so a corrupt source leaves a partial or empty output file.
    /// </summary>
    public static bool DecompressFile(string SourceFilePath, string DestinationFilePath)
    {
        if (!File.Exists(SourceFilePath))
        {
            msg.MessageBox("Error in DecompressFile: file not found " + SourceFilePath);
            return false;
        }
        try
        {
            using (FileStream sourceStream = File.OpenRead(SourceFilePath))
            {
                using (FileStream targetStream = File.Create(DestinationFilePath))
                {
                    using (System.IO.Compression.GZipStream decompressionStream = new System.IO.Compression.GZipStream(sourceStream, CompressionMode.Decompress))
                    {
                        byte[] buffer = new byte[1024];
                        int bytesRead;
                        while ((bytesRead = decompressionStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            targetStream.Write(buffer, 0, bytesRead);
                        }
                    }
                }
            }
            GC.Collect();
            return true;
        }
        catch (Exception ex)
        {
            msg.MessageBox("Error in DecompressFile: file not found " + ex.Message);
            return false;
        }
    }
    /// <summary>
    /// GZip-compresses a file into CompressedFile and overwrites it. Any exception, including a
    /// missing source, returns false without a message.
    /// </summary>
    public static bool CompressFile(string FileToCompress, string CompressedFile)
    {
        try
        {
            using (FileStream sourceStream = File.OpenRead(FileToCompress))
            {
                using (FileStream destinationStream = File.Create(CompressedFile))
                {
                    using (GZipStream compressionStream = new GZipStream(destinationStream, CompressionMode.Compress))
                    {
                        sourceStream.CopyTo(compressionStream);
                    }
                }
            }
            GC.Collect();
            return true;
        }
        catch (Exception ex)
        {
            return false;
        }
    }
    public static byte[] Compress(byte[] raw)
    {
        using (MemoryStream memory = new MemoryStream())
        {
            // leaveOpen true keeps memory usable after the GZipStream is disposed. The inner using
            // must close first, so the GZip footer is written before ToArray copies the bytes.
            using (GZipStream gzip = new GZipStream(memory,
                CompressionMode.Compress, true))
            {
                gzip.Write(raw, 0, raw.Length);
            }
            return memory.ToArray();
        }
    }
    /// <summary>
    /// Extracts every entry of a ZIP archive below DestinationFolder, which must already exist; a
    /// missing archive or folder is reported in a message box. Entries of length zero, which
    /// include folder entries, only get their directory created, so empty files are not produced.
    /// Existing files are overwritten.
    /// </summary>
    public static bool DecompressZipFile(string ZipFilePath, string DestinationFolder)
    {
        if (!File.Exists(ZipFilePath))
        {
            MessageBox.Show(ZipFilePath + " doesn't exist");
            return false;
        }
        if (!Directory.Exists(DestinationFolder))
        {
            MessageBox.Show(DestinationFolder + " doesn't exist");
            return false;
        }
        using (var zipToOpen = File.Open(ZipFilePath, FileMode.Open))
        {
            using var archive = new ZipArchive(zipToOpen);
            foreach (var entry in archive.Entries)
            {
                using (var file = entry.Open())
                {
                    // Each entry's resolved path must start with the destination root. The first
                    // entry that resolves outside it stops extraction with false, and entries
                    // already written stay on disk.
                    var filePath = Path.GetFullPath(Path.Combine(DestinationFolder, entry.FullName));
                    // The trailing separator makes a sibling folder such as C:\out2 fail the
                    // prefix test for C:\out.
                    var destRoot = Path.GetFullPath(DestinationFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if (!filePath.StartsWith(destRoot, StringComparison.OrdinalIgnoreCase))
                        return false;
                    var dirPath = Path.GetDirectoryName(filePath);
                    if (!Directory.Exists(dirPath))
                        Directory.CreateDirectory(dirPath);

                    if (entry.Length > 0)
                    {
                        using var destination = new FileStream(filePath,
                            FileMode.Create,
                            FileAccess.Write);
                        file.CopyTo(destination);
                    }
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Reverses Compress by reading the GZip stream in 4 KB blocks until Read returns 0. Bad input
    /// returns null instead of throwing, and the error text is shown only when a debugger is
    /// attached.
    /// </summary>
    public static byte[] Decompress(byte[] data)
    {
        try
        {
            using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            {
                const int size = 4096;
                byte[] buffer = new byte[size];
                using (MemoryStream memory = new MemoryStream())
                {
                    int count = 0;
                    do
                    {
                        count = gzip.Read(buffer, 0, size);
                        if (count > 0)
                        {
                            memory.Write(buffer, 0, count);
                        }
                    }
                    while (count > 0);
                    return memory.ToArray();
                }
            }
        }
        catch (Exception ex)
        {
            if (IsRunningInIde) MessageBox.Show("GZip Decompress Error:\n" + ex.Message + "\n" + ex.StackTrace);
            return null;
        }

    }

    /// <summary>
    /// Compresses first, then encrypts: bytes go into the GZipStream, whose output feeds the AES
    /// CryptoStream, which writes into ms. With AesManaged defaults the key is 32 bytes and the IV
    /// 16, both derived from the password alone, so equal input and password always give equal
    /// output.
    /// </summary>
    public static byte[] CompressEncrypt(byte[] jsonData, string password)
    {
        using (var aes = new AesManaged())
        {
            byte[] key, iv;
            key = DeriveKey(password, aes.KeySize / 8, aes.BlockSize / 8, out iv);
            aes.Key = key;
            aes.IV = iv;

            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                using (var gzip = new GZipStream(cs, CompressionMode.Compress))
                {
                    // Leaving the using block disposes gzip and then cs, which writes the GZip
                    // footer and the final padded AES block. ToArray must come after that.
                    gzip.Write(jsonData, 0, jsonData.Length);
                }
                return ms.ToArray();
            }
        }
    }

    /// <summary>
    /// Mirror of CompressEncrypt: it decrypts through the CryptoStream and inflates the plaintext.
    /// A wrong password usually fails the padding or GZip header check and throws instead of
    /// returning data.
    /// </summary>
    public static byte[] DecompressDecrypt(byte[] encryptedData, string password)
    {
        using (var aes = new AesManaged())
        {
            byte[] key, iv;
            key = DeriveKey(password, aes.KeySize / 8, aes.BlockSize / 8, out iv);
            aes.Key = key;
            aes.IV = iv;

            using (var ms = new MemoryStream(encryptedData))
            using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
            using (var gzip = new GZipStream(cs, CompressionMode.Decompress))
            using (var outputMs = new MemoryStream())
            {
                gzip.CopyTo(outputMs);
                return outputMs.ToArray();
            }
        }
    }

    /// <summary>
    /// The key is the first keySize bytes of SHA-256 of the UTF-8 password, and the IV is the first
    /// ivSize bytes of SHA-256 of that key. Both sizes must be at most 32, the digest length, or
    /// Array.Copy throws.
    /// </summary>
    static byte[] DeriveKey(string password, int keySize, int ivSize, out byte[] iv)
    {
        using (var sha256 = SHA256.Create())
        {
            byte[] key = new byte[keySize];
            byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
            Array.Copy(sha256.ComputeHash(passwordBytes), key, keySize);

            iv = new byte[ivSize];
            Array.Copy(sha256.ComputeHash(key), iv, ivSize);

            return key;
        }
    }

    /// <summary>
    /// Deletes the top-level files of two cache folders: IdeaSettings.CacheFolder and
    /// AppData\&lt;process name&gt;\Cache-&lt;login&gt;. Subfolders are left alone. An IOException,
    /// such as from a locked file, stops deletion in that folder and leaves its remaining files.
    /// </summary>
    public static void ClearCache()
    {
        if (Directory.Exists(IdeaSettings.CacheFolder + "\\"))
        {
            try
            {
                var di = new DirectoryInfo(IdeaSettings.CacheFolder + "\\");
                foreach (var file in di.GetFiles())
                {
                    file.Delete();
                }
            }
            catch (IOException) { }
        }

        var path = System.IO.Path.Combine(
               Engines.GetAppDataFolder(),
               Engines.GetApplicationName,
               "Cache-" + IdeaSettings.CloudUser.Login);
        if (Directory.Exists(path))
        {
            try
            {
                var di = new DirectoryInfo(path);
                foreach (var file in di.GetFiles())
                {
                    file.Delete();
                }
            }
            catch (IOException) { }
        }
    }
    public static bool IsVaildated(FrameworkElement ControlToValidate)
    {
        // Shortest form: requires non-empty text and uses the control itself as the caption
        // source.
        return Engines.IsVaildated(ControlToValidate, controlsValidationEnum.sString, ControlToValidate, null);
    }
    public static bool IsVaildated(FrameworkElement ControlToValidate, controlsValidationEnum ValidationDataType, FrameworkElement CaptionControl)
    {
        return Engines.IsVaildated(ControlToValidate, ValidationDataType, CaptionControl, null);
    }
    /// <summary>
    /// Reads the control's text by its runtime type name and checks it against ValidationDataType.
    /// On failure it focuses a control, shows a translated message naming the field, and returns
    /// false. Controls outside the input types listed below, such as TextBlock or Label, are
    /// rejected up front unless OnFalseFocusGoesTo is given.
    /// </summary>
    public static bool IsVaildated(FrameworkElement ControlToValidate, controlsValidationEnum ValidationDataType, FrameworkElement CaptionControl, FrameworkElement OnFalseFocusGoesTo = null)
    {
        string StringToValid = "";
        bool Result = false;
        if (ControlToValidate.GetType() != typeof(IdeaTextBoxControl) &&
        ControlToValidate.GetType() != typeof(IdeaSelectorControl) &&
        ControlToValidate.GetType() != typeof(System.Windows.Controls.TextBox) &&
        ControlToValidate.GetType() != typeof(IdeaTextbox) &&
        ControlToValidate.GetType() != typeof(System.Windows.Controls.PasswordBox) &&
        ControlToValidate.GetType() != typeof(System.Windows.Controls.ComboBox) &&
        OnFalseFocusGoesTo == null)
        {
            msg.MessageBox("You must supply OnFalseFocusGoesTo when validating TextBlock or Label");
            return false;
        }

        // Matching is by simple type name. A type with an unlisted name leaves StringToValid
        // empty, which fails every data type check.
        switch (ControlToValidate.GetType().Name)
        {
            case "IdeaTextbox":
            case "TextBox":
                StringToValid = ((System.Windows.Controls.TextBox)ControlToValidate).Text;
                break;
            case "PasswordBox":
                StringToValid = ((System.Windows.Controls.PasswordBox)ControlToValidate).Password;
                break;
            case "TextBlock":
                StringToValid = ((System.Windows.Controls.TextBlock)ControlToValidate).Text;
                break;
            case "Label":
                StringToValid = ((System.Windows.Controls.Label)ControlToValidate).Content.ToString();
                break;
            case "IdeaTextBoxControl":
                StringToValid = ((IdeaTextBoxControl)ControlToValidate)._Text;
                break;
            case "IdeaSelectorControl":
                StringToValid = ((IdeaSelectorControl)ControlToValidate)._Text;
                break;
            case "ComboBox":
                StringToValid = ((System.Windows.Controls.ComboBox)ControlToValidate).Text;
                break;
        }
        switch (ValidationDataType)
        {
            case controlsValidationEnum.sString:
                if (StringToValid.Length == 0)
                {
                    Result = false;
                }
                else
                {
                    Result = true;
                }
                break;
            case controlsValidationEnum.sNumeric:
                if (!Engines.IsNumeric(StringToValid))
                {
                    Result = false;
                }
                else
                {
                    Result = true;
                }
                break;
            case controlsValidationEnum.sDate:
                if (!Engines.IsDate(StringToValid))
                {
                    Result = false;
                }
                else
                {
                    Result = true;
                }
                break;
            case controlsValidationEnum.sEmail:
                if (!Engines.IsEmail(StringToValid))
                {
                    Result = false;
                }
                else
                {
                    Result = true;
                }
                break;
            default:
                // An unrecognised enum value returns false at once, without focusing or messaging.
                return false;

        }
        if (!Result)
        {
            System.Windows.FrameworkElement FocusControl;
            // The focus target is OnFalseFocusGoesTo when given, otherwise the control being
            // validated.
            if (OnFalseFocusGoesTo == null)
            {
                FocusControl = ControlToValidate;
            }
            else
            {
                FocusControl = OnFalseFocusGoesTo;
            }
            if (FocusControl.GetType() == typeof(IdeaTextBoxControl))
            {
                ((IdeaTextBoxControl)FocusControl).Focus();
            }
            else if (FocusControl.GetType() == typeof(IdeaSelectorControl))
            {
                ((IdeaSelectorControl)FocusControl).Focus();
            }
            else
            {
                FocusControl.Focus();
            }
            // The caption comes from _Title, TextBlock.Text or Label.Content; any other caption
            // type falls through to the Label cast.
            msg.MessageBox(TranslateExtension.Translate("mustSupplyValid") + " " +
                (CaptionControl.GetType() == typeof(IdeaTextBoxControl) ? ((IdeaTextBoxControl)CaptionControl)._Title :
                CaptionControl.GetType() == typeof(IdeaSelectorControl) ? ((IdeaSelectorControl)CaptionControl)._Title :
                CaptionControl.GetType() == typeof(TextBlock) ? ((TextBlock)CaptionControl).Text : ((Label)CaptionControl).Content.ToString()));
            return false;
        }
        return true;
    }
    /// <summary>
    /// Maps a zero-based index to letters like spreadsheet columns: 0-25 are A-Z, 26 is AA, 701 is
    /// ZZ and 702 is AAA. The last letter comes from n % 26, then it recurses on n / 26 - 1.
    /// Example: 27 gives 'B' from 27 % 26 = 1, then (27 - 1) / 26 = 1, and Permutate(0) = "A" is
    /// prefixed, giving "AB".
    /// </summary>
    public static string Permutate(int numberToPermute)
    {
        string result = ((char)(65 + (numberToPermute % 26))).ToString();
        numberToPermute = (numberToPermute - numberToPermute % 26) / 26;
        if (numberToPermute > 0)
            result = Permutate(numberToPermute - 1) + result;
        return result;
    }
    public static int PermuteSearch(string searchString)
    {
        // Searches the full index range for the input's length.
        return (Engines.PermuteSearch(searchString, -1));
    }
    /// <summary>
    /// Binary search over Permutate values, after upper-casing the input. With lastEl -1 the range
    /// covers every code of that length: 0-25, 26-701, 702-18277 or 18278-475253. A caller-supplied
    /// lastEl leaves firstEl at 0. A hit returns its index, and a miss returns firstEl - 1.
    /// Example: "ab" becomes "AB" and returns 27.
    /// </summary>
    public static int PermuteSearch(string searchString, int lastEl)
    {
        int firstEl = 0;
        int last = 0;
        int middle = 0;
        bool inverse = false;
        searchString = searchString.ToUpper();
        switch (searchString.Length)
        {
            case 1:
                {
                    if (lastEl == -1)
                    {
                        lastEl = 25;
                        firstEl = 0;
                    }
                    break;
                }
            case 2:
                {
                    if (lastEl == -1)
                    {
                        lastEl = 701;
                        firstEl = 26;
                    }
                    break;
                }
            case 3:
                {
                    if (lastEl == -1)
                    {
                        lastEl = 18277;
                        firstEl = 702;
                    }
                    break;
                }
            case 4:
                {
                    if (lastEl == -1)
                    {
                        lastEl = 475253;
                        firstEl = 18278;
                    }
                    break;
                }
            case 5:
                {
                    System.Windows.MessageBox.Show("5 letters permutes is not supported");
                    return -1;
                }
            default:
                {
                    break;
                }
        }
        last = lastEl;
        // inverse flips the comparison when the first code sorts after the last, so the search
        // still narrows toward the target. Comparisons use current-culture string ordering.
        if (Permutate(firstEl).CompareTo(Permutate(last)) > 0)
            inverse = true;
        do
        {
            middle = (firstEl + last) / 2;
            if (Permutate(middle).CompareTo(searchString) == 0)
                return middle;
            if (Permutate(middle).CompareTo(searchString) < 0 ^ inverse)
                firstEl = middle + 1;
            else
                last = middle - 1;
        } while (firstEl <= last);
        return firstEl - 1;
    }
    /// <summary>
    /// Breaks a byte count into TB, GB, MB, KB and bytes using powers of 1024, skipping zero units.
    /// Example: 1,049,600 is 1,048,576 + 1024, giving "1MB, 1KB, ". Leftover bytes get "Bytes" with
    /// no separator, so 5 gives "5Bytes". Zero or negative sizes give an empty string.
    /// </summary>
    public static string BytesToText(long SizeInBytes)
    {
        string Result = "";
        long FullNumberToBreakUp = SizeInBytes;
        int Unit = 4;
        double fact = Math.Pow(1024, Unit);
        while (FullNumberToBreakUp > 0)
        {
            if (FullNumberToBreakUp >= fact)
            {
                Result = Result +
                Math.Floor(FullNumberToBreakUp / fact) +
                (Unit == 4 ? "TB, " : Unit == 3 ? "GB, " : Unit == 2 ? "MB, " : Unit == 1 ? "KB, " : "Bytes");
                FullNumberToBreakUp = (long)(FullNumberToBreakUp - (Math.Floor(FullNumberToBreakUp / fact) * fact));
            }
            // Once Unit reaches 0 the factor is 1, so the next pass consumes the remainder and the
            // loop ends.
            Unit = (Unit == 4 ? 3 : Unit == 3 ? 2 : Unit == 2 ? 1 : 0);
            fact = Math.Pow(1024, Unit);
        }
        return Result;
    }
    public static string GetApplicationFolder
    {
        get
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => assembly.CodeBase.EndsWith(".exe"))                
                .Select(assembly => Path.GetDirectoryName(assembly.CodeBase.Replace("file:///", ""))).FirstOrDefault() + "\\"; ;
        }
    }

    public static string GetTempFolder {
        get {
            return Path.GetTempPath();
        }
    }
    public static string GetApplicationName
    {
        get
        {
            // Also used by ClearCache to build the per-user cache path.
            return Process.GetCurrentProcess().ProcessName.Replace(".vshost", "");
        }
    }

    public static string GetAppDataFolder()
    {
        return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    }

    /// <summary>
    /// Serializes with BinaryFormatter and replaces any existing file. The object graph must be
    /// marked [Serializable], or Serialize throws SerializationException.
    /// </summary>
    public static void WriteToBinaryFile<T>(string filePath, T objectToWrite)
    {
        using (Stream stream = File.Open(filePath, FileMode.Create))
        {
            var binaryFormatter = new BinaryFormatter();
            binaryFormatter.Serialize(stream, objectToWrite);
        }
    }

    public static T ReadFromBinaryFile<T>(string filePath)
    {
        using (Stream stream = File.Open(filePath, FileMode.Open))
        {
            var binaryFormatter = new BinaryFormatter();

            // The stored object must be T or derived from it, or the cast throws
            // InvalidCastException.
            return (T)binaryFormatter.Deserialize(stream);
        }
    }

    /// <summary>
    /// Removes every handler of routedEvent from element. It reads UIElement's non-public
    /// EventHandlersStore through reflection, so it depends on those framework member names. A null
    /// store means no handler was ever added, so nothing is done.
    /// </summary>
    public static void RemoveRoutedEventHandlers(UIElement element, RoutedEvent routedEvent)
    {
        object obj = typeof(UIElement)
            .GetProperty("EventHandlersStore", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(element, null);

        if (obj == null)
            return;

        RoutedEventHandlerInfo[] routedEventHandlers =
            (RoutedEventHandlerInfo[])obj.GetType().GetMethod("GetRoutedEventHandlers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(obj, new object[] { routedEvent });

        foreach (var routedEventHandler in routedEventHandlers)
        {
            element.RemoveHandler(routedEvent, routedEventHandler.Handler);
        }
    }
    /// <summary>
    /// Turns the digits of ICode into a braced string with one character per digit pair; non-digits
    /// are dropped first. Pairs 00-90 become character code pair + 32, and pairs 91-99 become pair
    /// + 100. Example: "12-34" keeps "1234", the pairs 12 and 34 give codes 44 and 66, and the
    /// result is "{,B}".
    /// </summary>
    public static string Get2of5I2(string ICode)
    {
        char C;
        int j = 0;
        string Cd = null;
        int Ck = 0;
        Cd = ICode;
        Ck = 0;
        string s = null;
        int N = 0;
        string m = null;
        int cI = 0;
        string sDigit = null;
        int Nc = 0;
        char chCheckDigit = ' ';
        int i = 0;
        s = "";
        N = Cd.Length;
        for (i = 0; i <= N - 1; i++)
        {
            m = Cd.Substring(i, 1);
            if (m[0] <= '9' & m[0] >= '0')
            {
                s += m;
            }
        }
        sDigit = s;
        Nc = sDigit.Length;
        if (Ck == 1)
        {
            if (Nc > 253)
                sDigit = sDigit.Substring(0, 253);
            if (sDigit.Length % 2 == 0)
                sDigit = "0" + sDigit;

            int Odd = 0;
            int CkSum = 0;
            int Total = 0;

            m = "";
            cI = 0;
            Odd = 1; CkSum = 0;
            for (i = sDigit.Length - 1; i >= 0; i += -1)
            {
                m = sDigit.Substring(i, 1);
                cI = Convert.ToInt32(m) - 48;

                if (Odd == 1)
                {
                    CkSum += (cI * 3);
                    Odd = 0;
                }
                else
                {
                    CkSum += cI;
                    Odd = 1;
                }
            }

            if (CkSum % 10 == 0)
            {
                Total = Convert.ToInt32("0");
            }
            else
            {
                Total = 10 - (CkSum % 10) + Convert.ToInt32("0");
            }
            chCheckDigit = Convert.ToChar(Total);
        }
        else
        {
            // Caps the digits at 254 and pads an odd count with a leading zero, so every digit
            // falls into a pair: "123" becomes "0123".
            if (Nc > 254)
                sDigit = sDigit.Substring(0, 254);
            if (sDigit.Length % 2 == 1)
                sDigit = "0" + sDigit;
        }
        sDigit += chCheckDigit.ToString();
        s = "";
        // Reads two characters at a time and stops before a lone final character.
        for (i = 0; i < sDigit.Length - 1; i += 2)
        {
            j = Convert.ToInt32(sDigit.Substring(i, 2));
            if (j <= 90 & j >= 0)
            {
                j += 32;
            }
            else if (j <= 99 & j >= 91)
            {
                j += 100;
            }
            else
            {
                j = -1;
            }
            C = Convert.ToChar(j);
            s += C.ToString();
        }
        s = "{" + s + "}";
        return s;
    }

    public static string Base64Encode(string plainText)
    {
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
        return System.Convert.ToBase64String(plainTextBytes);
    }

    public static string Base64Decode(string base64EncodedData)
    {
        // Invalid Base64 makes FromBase64String throw FormatException; the bytes are decoded as
        // UTF-8, matching Base64Encode.
        var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
        return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
    }
    public static ImageSource GetImageSourceFromResource(string psResourceName)
    {
        try
        {
            // Loads images/<name> from the executing assembly's resources through a pack URI; any
            // failure returns null instead of throwing.
            return BitmapFrame.Create(new System.Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/images/" + psResourceName, System.UriKind.RelativeOrAbsolute));
        }
        catch (Exception ex)
        {
            return null;
        }
    }
    /// <summary>
    /// Copies the pixels of a GDI+ bitmap into a WPF BitmapSource. LockBits requests 32bpp ARGB,
    /// converting other formats, and that memory layout matches WPF's Bgra32, so no channel swap is
    /// needed.
    /// </summary>
    public static BitmapSource GetImageSourceFromBitmap(System.Drawing.Bitmap bitmap)
    {
        if (bitmap == null)
        {
            throw new ArgumentNullException("bitmap");
        }

        System.Drawing.Rectangle r = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
        System.Drawing.Imaging.BitmapData bd = bitmap.LockBits(r, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        try
        {
            // At 4 bytes per pixel the stride equals width × 4, so 100×50 gives a 20,000-byte
            // buffer.
            int len = r.Width * r.Height * 4;
            return BitmapSource.Create(bitmap.Width, bitmap.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution, PixelFormats.Bgra32, null, bd.Scan0, len, bd.Stride);
        }
        finally
        {
            bitmap.UnlockBits(bd);
        }
    }

    /// <summary>
    /// Both sizes are in bytes and shared by HashString and HashVerify. Changing either makes
    /// HashVerify read earlier stored hashes at the wrong offsets.
    /// </summary>
    private static int SaltSize = 32;
    private static int HashSize = 32;
    /// <summary>
    /// Produces "$HASH:=:V1$100000$&lt;base64&gt;". The Base64 holds 32 random salt bytes followed
    /// by 32 PBKDF2 bytes, 64 bytes or 88 characters in all. A fresh salt on each call means the
    /// same password gives a different string every time.
    /// </summary>
    public static string HashString(string password)
    {
        using (var provider = new RNGCryptoServiceProvider())
        {
            byte[] salt = new byte[SaltSize];
            provider.GetBytes(salt);

            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 100000))
            {
                byte[] hash = pbkdf2.GetBytes(HashSize);

                byte[] hashBytes = new byte[SaltSize + HashSize];
                Array.Copy(salt, 0, hashBytes, 0, SaltSize);
                Array.Copy(hash, 0, hashBytes, SaltSize, HashSize);

                string base64Hash = Convert.ToBase64String(hashBytes);

                return string.Format("$HASH:=:V1${0}${1}", 100000, base64Hash);
            }
        }
    }
    /// <summary>
    /// Checks a password against a HashString result; two empty strings match. After the prefix is
    /// removed, the rest is split on '$', which Base64 never contains. The iteration count and salt
    /// are read back and PBKDF2 is rerun. Example: "$HASH:=:V1$100000$abc..." splits into "100000"
    /// and the Base64 part.
    /// </summary>
    public static bool HashVerify(string password, string hashedPassword)
    {
        if (password.Length == 0 && hashedPassword.Length == 0)
            return true;

        if (!hashedPassword.Contains("HASH:=:V1$"))
            return false;

        string[] parts = hashedPassword.Replace("$HASH:=:V1$", "").Split('$');

        int iterations = int.Parse(parts[0]);
        byte[] hashBytes = Convert.FromBase64String(parts[1]);

        byte[] salt = new byte[SaltSize];
        Array.Copy(hashBytes, 0, salt, 0, SaltSize);

        using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
        {
            byte[] hash = pbkdf2.GetBytes(HashSize);

            // A stored value whose length is not salt plus hash fails. The loop compares every
            // byte of the stored tail without stopping at the first difference.
            bool isEqual = (hashBytes.Length == salt.Length + hash.Length);
            for (int i = 0; i < hash.Length && i + SaltSize < hashBytes.Length; i++)
            {
                isEqual &= hashBytes[i + SaltSize] == hash[i];
            }
            return isEqual;
        }
    }
}

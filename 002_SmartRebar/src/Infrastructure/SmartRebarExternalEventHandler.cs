/*
 * Handles Revit external events for the rebar tool. Execute runs the request id that was stored by
 * MakeRequest, but only after a runtime licence check passes, and it resets the id whatever the
 * outcome. The check reads an encrypted, HMAC-protected state file from the user profile and
 * compares its machine hash with one computed on this PC. It then compares a time taken from an
 * HTTP Date header against the stored refresh deadline and expiry, and caches the result for three
 * minutes. Diagnostics write the parameters of the first generated area reinforcement that still
 * exists, and of its boundary curves, to the window log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Clipper2Lib;
using Microsoft.Win32;

namespace SmartRebar.Infrastructure
{
    public partial class SmartRebarExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Stays null until SetWindow is called; every log call goes through ?. so messages are
        /// silently dropped while no window is attached.
        /// </summary>
        private UI.MainWindow _window;
        private readonly SmartRebarSessionState _state;
        /// <summary>
        /// True only when the session state exists and its DetailedLogEnabled flag is set.
        /// </summary>
        private bool VerboseGeometryDiagnostics
        {
            get { return _state != null && _state.DetailedLogEnabled; }
        }

        /// <summary>
        /// Pending request, written by MakeRequest and read once by Execute, which resets it to
        /// None in its finally block; a second MakeRequest before Execute runs overwrites the
        /// first.
        /// </summary>
        private SmartRebarRequestId _requestId = SmartRebarRequestId.None;

        // Кэш результата runtime-проверки, чтобы не ходить в интернет при каждом вызове
        // внешнего события.
        private DateTime _runtimeGateCheckedUtc = DateTime.MinValue;
        /// <summary>
        /// Outcome and message of the last real check, reused while the timestamp above is younger
        /// than three minutes.
        /// </summary>
        private bool _runtimeGateIsOk;
        private string _runtimeGateMessage = string.Empty;

        /// <summary>
        /// The first two Int32 values of the state file must equal these, or the file is rejected.
        /// </summary>
        private const int RuntimeStampMagic = 0x314D5250;
        private const int RuntimeStampVersion = 1;
        private const string RuntimeStampFileName = "state.dat";

        /// <summary>
        /// NoLicense covers a machine mismatch, zero days or expiry; Refresh covers an unreadable
        /// file or a passed refresh deadline; Internet covers the case where no time source
        /// answered.
        /// </summary>
        private const string RuntimeNoLicenseMessage = "На данном ПК нет лицензии QuaveZo.";
        private const string RuntimeRefreshMessage = "На данном ПК нет актуальной лицензии QuaveZo. Запустите QuaveZo для актуализации данных.";
        private const string RuntimeInternetMessage = "Не удалось проверить актуальность данных QuaveZo. Проверьте интернет и запустите QuaveZo для актуализации данных.";

        public SmartRebarExternalEventHandler(SmartRebarSessionState state)
        {
            _state = state ?? throw new ArgumentNullException(nameof(state));
        }

        public void SetWindow(UI.MainWindow window)
        {
            _window = window;
        }

        /// <summary>
        /// Only records the id; the work happens when Revit later calls Execute on its API thread.
        /// </summary>
        public void MakeRequest(SmartRebarRequestId requestId)
        {
            _requestId = requestId;
        }

        public string GetName()
        {
            return "SmartRebar External Event Handler";
        }

        public void Execute(UIApplication app)
        {
            try
            {
                string runtimeFailureText;
                // On failure EnsureRuntimeReady has already shown the dialog, and the finally
                // block still clears the request.
                if (!EnsureRuntimeReady(true, out runtimeFailureText))
                    return;

                // None and any id without a case fall through and do nothing.
                switch (_requestId)
                {
                    case SmartRebarRequestId.GenerateAreaReinforcement:
                        ExecuteGenerateAreaReinforcement(app);
                        break;
                    case SmartRebarRequestId.DeleteGeneratedAreaReinforcement:
                        ExecuteDeleteGeneratedAreaReinforcement(app);
                        break;
                    case SmartRebarRequestId.ValidateActiveView:
                        ExecuteValidateActiveView(app);
                        break;
                    case SmartRebarRequestId.PickSlab:
                        ExecutePickSlab(app);
                        break;
                    case SmartRebarRequestId.CreatePreviewContour:
                        ExecuteCreatePreviewContour(app);
                        break;
                    case SmartRebarRequestId.ApplyPreviewTransform:
                        ExecuteApplyPreviewTransform(app);
                        break;
                    case SmartRebarRequestId.DeletePreviewContour:
                        ExecuteDeletePreviewContour(app);
                        break;
                    case SmartRebarRequestId.CreateZonesPreview:
                        ExecuteCreateZonesPreview(app);
                        break;
                    case SmartRebarRequestId.DeleteZonesPreview:
                        ExecuteDeleteZonesPreview(app);
                        break;
                    case SmartRebarRequestId.DiagnoseGeneratedAreaReinforcement:
                        ExecuteDiagnoseGeneratedAreaReinforcement(app);
                        break;
                    case SmartRebarRequestId.LoadGenerationTypes:
                        ExecuteLoadGenerationTypes(app);
                        break;
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                _window?.AppendLog("Операция отменена пользователем.");
            }
            catch (Exception ex)
            {
                // Other exceptions are only logged and not rethrown, so a failed request does not
                // propagate back into Revit.
                _window?.AppendLog("Ошибка Revit API: " + ex.Message);
            }
            finally
            {
                _requestId = SmartRebarRequestId.None;
            }
        }

        /// <summary>
        /// A failed result is cached too. For example, if a check at 10:00:00 fails for lack of
        /// internet, calls up to 10:02:59 return false without touching the network, and the first
        /// call at 10:03:00 or later checks again. Cached failures only show the dialog, while a
        /// fresh failure also writes to the log.
        /// </summary>
        public bool EnsureRuntimeReady(bool showDialog, out string failureText)
        {
            failureText = string.Empty;

            // 3-минутный кэш — компромисс между частотой сетевых запросов
            // и реакцией на отзыв лицензии.
            DateTime now = DateTime.UtcNow;
            // MinValue marks that no check has run yet in this handler instance.
            if (_runtimeGateCheckedUtc != DateTime.MinValue &&
                (now - _runtimeGateCheckedUtc).TotalMinutes < 3)
            {
                if (!_runtimeGateIsOk)
                {
                    failureText = _runtimeGateMessage;
                    if (showDialog && !string.IsNullOrWhiteSpace(failureText))
                        TaskDialog.Show("SmartRebar", failureText);
                }
                return _runtimeGateIsOk;
            }

            // The timestamp is set whether the check passed or failed, which starts the
            // three-minute cache window in both cases.
            bool ok = TryValidateEmbeddedState(out failureText);
            _runtimeGateCheckedUtc = now;
            _runtimeGateIsOk = ok;
            _runtimeGateMessage = failureText ?? string.Empty;

            if (!ok)
            {
                _window?.AppendLog(_runtimeGateMessage);
                if (showDialog && !string.IsNullOrWhiteSpace(_runtimeGateMessage))
                    TaskDialog.Show("SmartRebar", _runtimeGateMessage);
            }
            return ok;
        }

        /// <summary>
        /// Checks run in a fixed order: readable file, machine hash, positive day count, internet
        /// time, expiry arithmetic, refresh deadline, expiry. When both the refresh deadline and
        /// the expiry have passed, the refresh message wins.
        /// </summary>
        private static bool TryValidateEmbeddedState(out string failureText)
        {
            failureText = RuntimeRefreshMessage;

            byte[] machineHash;
            DateTime issuedUtc;
            int mainLicenseDaysRemaining;
            DateTime refreshUntilUtc;

            if (!TryReadEmbeddedState(out machineHash, out issuedUtc, out mainLicenseDaysRemaining, out refreshUntilUtc))
            {
                failureText = RuntimeRefreshMessage;
                return false;
            }

            // Привязка к машине не зависит от интернета.
            byte[] expectedMachineHash = BuildMachineHash();
            // Runs before any network access, so a copied state file fails here even while
            // offline.
            if (!FixedTimeEquals(machineHash, expectedMachineHash))
            {
                failureText = RuntimeNoLicenseMessage;
                return false;
            }

            if (mainLicenseDaysRemaining <= 0)
            {
                failureText = RuntimeNoLicenseMessage;
                return false;
            }

            DateTime trustedUtc;
            // With no reachable time source the check fails even if the file itself is valid.
            if (!TryGetInternetUtcNow(out trustedUtc))
            {
                failureText = RuntimeInternetMessage;
                return false;
            }

            DateTime expiresUtc;
            try
            {
                // AddDays throws when the result leaves the DateTime range; that is treated as
                // having no licence.
                expiresUtc = issuedUtc.AddDays(mainLicenseDaysRemaining);
            }
            catch
            {
                failureText = RuntimeNoLicenseMessage;
                return false;
            }

            if (trustedUtc > refreshUntilUtc)
            {
                failureText = RuntimeRefreshMessage;
                return false;
            }

            if (trustedUtc > expiresUtc)
            {
                failureText = RuntimeNoLicenseMessage;
                return false;
            }

            return true;
        }

        /// <summary>
        /// The file holds, as little-endian values, Int32 magic, Int32 version, Int32 IV length
        /// (1–64) with the IV, Int32 cipher length with the cipher, and Int32 MAC length (1–128)
        /// with the MAC. Any failure returns false with all outputs reset.
        /// </summary>
        private static bool TryReadEmbeddedState(out byte[] machineHash, out DateTime issuedUtc, out int mainLicenseDaysRemaining, out DateTime refreshUntilUtc)
        {
            machineHash = null;
            issuedUtc = DateTime.MinValue;
            mainLicenseDaysRemaining = 0;
            refreshUntilUtc = DateTime.MinValue;

            try
            {
                string file = GetEmbeddedStatePath();
                if (!File.Exists(file)) return false;

                byte[] blob = File.ReadAllBytes(file);
                // 64 bytes is the minimum accepted size; anything shorter is rejected before
                // parsing.
                if (blob == null || blob.Length < 64) return false;

                using (MemoryStream ms = new MemoryStream(blob))
                using (BinaryReader br = new BinaryReader(ms, Encoding.UTF8))
                {
                    int magic = br.ReadInt32();
                    if (magic != RuntimeStampMagic) return false;

                    int version = br.ReadInt32();
                    if (version != RuntimeStampVersion) return false;

                    int ivLength = br.ReadInt32();
                    if (ivLength <= 0 || ivLength > 64) return false;
                    byte[] iv = br.ReadBytes(ivLength);
                    if (iv.Length != ivLength) return false;

                    int cipherLength = br.ReadInt32();
                    // The cipher length may not exceed the whole blob, which limits how much
                    // ReadBytes can allocate; a short read is caught on the next line.
                    if (cipherLength <= 0 || cipherLength > blob.Length) return false;
                    byte[] cipher = br.ReadBytes(cipherLength);
                    if (cipher.Length != cipherLength) return false;

                    int macLength = br.ReadInt32();
                    // Position after reading the MAC length, minus its 4 bytes, is where that
                    // field starts, so the MAC covers magic through the end of the cipher. With a
                    // 16-byte IV and a 48-byte cipher it covers 4+4+4+16+4+48 = 80 bytes.
                    int payloadLength = (int)ms.Position - 4;
                    if (macLength <= 0 || macLength > 128) return false;
                    byte[] storedMac = br.ReadBytes(macLength);
                    if (storedMac.Length != macLength) return false;

                    byte[] macData = new byte[payloadLength];
                    Buffer.BlockCopy(blob, 0, macData, 0, payloadLength);
                    // The MAC is verified before decryption, so altered cipher bytes are never
                    // passed to AES.
                    byte[] macKey = Derive32(RuntimeMacSeed, "mac|quavezo|v1");
                    byte[] expectedMac = ComputeHmac(macData, macKey);
                    if (!FixedTimeEquals(storedMac, expectedMac)) return false;

                    // The encryption key comes from a different seed and purpose string than the
                    // MAC key, so the two keys are independent.
                    byte[] encryptionKey = Derive32(RuntimeKeySeed, "enc|quavezo|v1");
                    // Wrong key or padding throws inside DecryptAesCbc, and the outer catch turns
                    // that into false.
                    byte[] plain = DecryptAesCbc(cipher, encryptionKey, iv);

                    using (MemoryStream pms = new MemoryStream(plain))
                    using (BinaryReader pbr = new BinaryReader(pms, Encoding.UTF8))
                    {
                        // The decrypted payload holds Int32 version 1, Int32 hash length (1–128)
                        // with the hash, Int64 issue ticks, Int32 day count, and Int64
                        // refresh-deadline ticks.
                        int payloadVersion = pbr.ReadInt32();
                        if (payloadVersion != 1) return false;

                        int hashLength = pbr.ReadInt32();
                        if (hashLength <= 0 || hashLength > 128) return false;
                        machineHash = pbr.ReadBytes(hashLength);
                        if (machineHash.Length != hashLength) return false;

                        long issuedTicks = pbr.ReadInt64();
                        mainLicenseDaysRemaining = pbr.ReadInt32();
                        long refreshTicks = pbr.ReadInt64();

                        // Ticks outside the DateTime range throw here and end in the catch below.
                        issuedUtc = new DateTime(issuedTicks, DateTimeKind.Utc);
                        refreshUntilUtc = new DateTime(refreshTicks, DateTimeKind.Utc);
                    }
                }

                return true;
            }
            catch
            {
                // Resets every output so the caller never sees a half-filled result.
                machineHash = null;
                issuedUtc = DateTime.MinValue;
                mainLicenseDaysRemaining = 0;
                refreshUntilUtc = DateTime.MinValue;
                return false;
            }
        }

        /// <summary>
        /// The path lies under the current user's profile, so another Windows account on the same
        /// PC does not find the file.
        /// </summary>
        private static string GetEmbeddedStatePath()
        {
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return Path.Combine(userProfile, "AppData", "LocalLow", "MiteNia", "QuaveZo", RuntimeStampFileName);
        }

        /// <summary>
        /// SHA-256 of MachineGuid and the computer name; without a MachineGuid it uses the computer
        /// name, domain and OS version string instead, with the same fixed suffix in both cases.
        /// Renaming the PC, or an OS version change in the fallback case, alters the hash.
        /// </summary>
        private static byte[] BuildMachineHash()
        {
            string machineGuid = GetMachineGuidSafe();
            string seed;

            if (!string.IsNullOrWhiteSpace(machineGuid))
                seed = machineGuid + "|" + Environment.MachineName;
            else
                seed = Environment.MachineName + "|" + Environment.UserDomainName + "|" + Environment.OSVersion.VersionString;

            byte[] bytes = Encoding.UTF8.GetBytes(seed + "|QuaveZo|Node|v1");
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(bytes);
        }

        /// <summary>
        /// A missing key or value, a blank value or any registry exception gives an empty string,
        /// which makes BuildMachineHash use its fallback seed.
        /// </summary>
        private static string GetMachineGuidSafe()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    object value = key != null ? key.GetValue("MachineGuid") : null;
                    if (value != null)
                    {
                        string text = value.ToString();
                        if (!string.IsNullOrWhiteSpace(text))
                            return text.Trim();
                    }
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Tries each RuntimeTimeSources URL in order and returns the first Date header that
        /// parses. GetResponse throws on error status codes, so such responses are skipped along
        /// with network failures. Each source has 5-second connect and read timeouts and bypasses
        /// the system proxy.
        /// </summary>
        private static bool TryGetInternetUtcNow(out DateTime utcNow)
        {
            utcNow = DateTime.MinValue;

            // TLS 1.2 — чтобы запросы срабатывали даже на старых машинах
            // с TLS 1.0/1.1 по умолчанию.
            try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; } catch { }

            foreach (string url in RuntimeTimeSources)
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = 5000;
                    request.ReadWriteTimeout = 5000;
                    request.AllowAutoRedirect = true;
                    request.UserAgent = "Mozilla/5.0";
                    request.Proxy = null;

                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        string dateHeader = response.Headers[HttpResponseHeader.Date];
                        DateTime parsed;
                        if (TryParseHttpUtc(dateHeader, out parsed))
                        {
                            utcNow = parsed;
                            return true;
                        }
                    }
                }
                catch
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Parses the GMT-suffixed form used by HTTP Date headers. AssumeUniversal makes a value
        /// without a zone count as UTC, and AdjustToUniversal converts one with an offset.
        /// </summary>
        private static bool TryParseHttpUtc(string value, out DateTime utc)
        {
            utc = DateTime.MinValue;
            if (string.IsNullOrWhiteSpace(value)) return false;

            DateTimeOffset parsed;
            if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
                out parsed))
            {
                utc = parsed.UtcDateTime;
                return true;
            }

            return false;
        }

        /// <summary>
        /// SHA-256 over the seed bytes followed by the UTF-8 purpose text gives 32 bytes, the
        /// AES-256 key size, and different purposes give different keys from one seed.
        /// </summary>
        private static byte[] Derive32(byte[] seed, string purpose)
        {
            byte[] purposeBytes = Encoding.UTF8.GetBytes(purpose);
            byte[] data = new byte[seed.Length + purposeBytes.Length];
            Buffer.BlockCopy(seed, 0, data, 0, seed.Length);
            Buffer.BlockCopy(purposeBytes, 0, data, seed.Length, purposeBytes.Length);

            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(data);
        }

        private static byte[] ComputeHmac(byte[] data, byte[] key)
        {
            using (HMACSHA256 hmac = new HMACSHA256(key))
                return hmac.ComputeHash(data);
        }

        /// <summary>
        /// Needs a 32-byte key and a 16-byte IV. The IV setter throws for any other length, which
        /// the reader's catch turns into false even though the reader accepts IV lengths up to 64.
        /// </summary>
        private static byte[] DecryptAesCbc(byte[] cipherBytes, byte[] key, byte[] iv)
        {
            using (Aes aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.BlockSize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = key;
                aes.IV = iv;

                using (MemoryStream output = new MemoryStream())
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                using (CryptoStream cryptoStream = new CryptoStream(output, decryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(cipherBytes, 0, cipherBytes.Length);
                    // FlushFinalBlock checks and strips the PKCS7 padding; a wrong key usually
                    // shows up here as an exception.
                    cryptoStream.FlushFinalBlock();
                    return output.ToArray();
                }
            }
        }

        // Сравнение в фиксированное время, чтобы нельзя было выудить содержимое
        // по времени ответа.
        private static bool FixedTimeEquals(byte[] a, byte[] b)
        {
            // Null inputs or different lengths return false at once; only equal-length contents go
            // through the timed loop.
            if (a == null || b == null) return false;
            if (a.Length != b.Length) return false;

            int diff = 0;
            // Every byte pair is XOR-ed into diff without breaking early, so the loop always runs
            // the full length.
            for (int i = 0; i < a.Length; i++)
                diff |= a[i] ^ b[i];

            return diff == 0;
        }
        /// <summary>
        /// Takes the first id in GeneratedReinforcementIds that still resolves in the active
        /// document, which skips elements deleted since they were generated.
        /// </summary>
        private void ExecuteDiagnoseGeneratedAreaReinforcement(UIApplication app)
        {
            UIDocument uidoc = app.ActiveUIDocument;

            if (uidoc == null || uidoc.Document == null)
            {
                _window?.AppendLog("Нет активного документа Revit.");
                return;
            }

            Document doc = uidoc.Document;

            ElementId generatedId = _state.GeneratedReinforcementIds
                .FirstOrDefault(id => id != null && id != ElementId.InvalidElementId && doc.GetElement(id) != null);

            if (generatedId == null || generatedId == ElementId.InvalidElementId)
            {
                _window?.AppendLog("Нет созданного армирования для диагностики.");
                return;
            }

            Element testElement = doc.GetElement(generatedId);
            if (testElement == null)
            {
                _window?.AppendLog("Не удалось получить созданный элемент армирования для диагностики.");
                return;
            }

            _window?.AppendLog("=== ДИАГНОСТИКА ARMING ELEMENT ===");
            _window?.AppendLog($"ElementId = {testElement.Id.IntegerValue}");
            _window?.AppendLog($"Name = {testElement.Name}");
            _window?.AppendLog($"Type = {testElement.GetType().Name}");

            // Logs every parameter of the element itself before its boundary curves.
            DumpElementParametersToLog(testElement, "REINF");

            AreaReinforcement reinforcement = testElement as AreaReinforcement;
            if (reinforcement != null)
            {
                // Boundary elements that are not AreaReinforcementCurve are skipped without
                // advancing the index, so CURVE#n counts only the curves that are logged.
                var curveIds = reinforcement.GetBoundaryCurveIds();

                int boundaryIndex = 0;
                foreach (ElementId curveId in curveIds)
                {
                    AreaReinforcementCurve areaCurve = doc.GetElement(curveId) as AreaReinforcementCurve;
                    if (areaCurve == null)
                        continue;

                    Curve curve = areaCurve.Curve;

                    // G17 prints the length with full precision, in Revit's internal unit of feet.
                    _window?.AppendLog($"--- CURVE #{boundaryIndex} | Id={curveId.IntegerValue} | Length={curve.Length:G17} ---");
                    DumpElementParametersToLog(areaCurve, $"CURVE#{boundaryIndex}");

                    boundaryIndex++;
                }
            }

            _window?.AppendLog("=== КОНЕЦ ДИАГНОСТИКИ ARMING ELEMENT ===");
        }

        /// <summary>
        /// Writes one log line per parameter in the form prefix | RO/RW | storage type | name |
        /// built-in name | raw value.
        /// </summary>
        private void DumpElementParametersToLog(Element element, string prefix)
        {
            if (element == null)
                return;

            IList<Parameter> parameters = element.GetOrderedParameters();
            if (parameters == null || parameters.Count == 0)
            {
                _window?.AppendLog($"{prefix}: параметров не найдено.");
                return;
            }

            foreach (Parameter p in parameters)
            {
                if (p == null) continue;

                string name = "<noname>";
                // Reading Definition can throw, so the placeholder name is kept in that case.
                try { name = p.Definition?.Name ?? "<noname>"; } catch { }

                string storageType = p.StorageType.ToString();
                string valueText = GetParameterValueAsString(p);

                string rw = p.IsReadOnly ? "RO" : "RW";
                string builtIn = TryGetBuiltInParameterName(p);

                _window?.AppendLog($"{prefix} | {rw} | {storageType} | {name} | {builtIn} | {valueText}");
            }
        }

        /// <summary>
        /// Returns raw stored values rather than display strings: doubles in internal units with
        /// G17, ids as integers, and AsValueString only for the remaining storage type. An
        /// exception becomes an "&lt;err: …&gt;" text so one bad parameter does not stop the dump.
        /// </summary>
        private string GetParameterValueAsString(Parameter p)
        {
            try
            {
                switch (p.StorageType)
                {
                    case StorageType.String:
                        return p.AsString() ?? "";

                    case StorageType.Integer:
                        return p.AsInteger().ToString();

                    case StorageType.Double:
                        return p.AsDouble().ToString("G17");

                    case StorageType.ElementId:
                        ElementId id = p.AsElementId();
                        return id != null ? id.IntegerValue.ToString() : "null";

                    default:
                        return p.AsValueString() ?? "";
                }
            }
            catch (Exception ex)
            {
                return $"<err: {ex.Message}>";
            }
        }

        /// <summary>
        /// Parameters without an InternalDefinition, such as shared ones, give "-"; internal
        /// parameters that are not built in report INVALID.
        /// </summary>
        private string TryGetBuiltInParameterName(Parameter p)
        {
            try
            {
                InternalDefinition def = p.Definition as InternalDefinition;
                if (def == null)
                    return "-";

                BuiltInParameter bip = def.BuiltInParameter;
                return bip.ToString();
            }
            catch
            {
                return "-";
            }
        }
    }
}

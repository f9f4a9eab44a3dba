/*
 * Brings the certificate-authority data used for signing up to date. When the stored ItVersion is
 * empty or at least "2020.04", it asks KCCRepository for newer files, passing the versions already
 * held. It merges any non-empty fields into Settings.CurrentCertificationFile, downloads the
 * referenced files into the application data folder and reads the KCC list from the downloaded
 * CAs.json. In every other case the KCC list comes from SignatureManager.
 */
using Common.CoreStandard.Model;
using Common.CoreStandard.Repository;
using EUSignStandardCommon;
using EUSignStandardCommon.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard.Tools;
using Newtonsoft.Json;

namespace Common.CoreStandard.Helpers
{

    public class CertificationUpdateHelper
    {
        private const string CAS_NAME = "CAs.json";
        private const string CACERTIFICATES_NAME = "CACertificates.p7b";

        public static async Task<List<KCC>> UpdateCertification(bool isTest)
        {
            var fileModel = new CertificationFileModel();
            var itVersion = Settings.Properties.ItVersion;

            // For example, an ItVersion of "2019.12" compares below "2020.04", so the store is
            // skipped and the SignatureManager list is returned directly.
            var isReadStore = String.IsNullOrEmpty(itVersion) || itVersion.StringToCompactedVersion() >= "2020.04".StringToCompactedVersion();

            if (isReadStore)
            {
                var keys = SignatureManager.GetKCCs();
                // With no KCCs available locally, the stored model is replaced by a fresh one, so
                // the request carries that fresh model's versions instead of stale ones.
                if (!keys.Any())
                {
                    Settings.CurrentCertificationFile = new CertificationFileModel();
                }

                fileModel = await KCCRepository.GetKCCs(new
                {
                    VersionCas = Settings.CurrentCertificationFile?.VersionCas,
                    VersionCert = Settings.CurrentCertificationFile?.VersionCert,
                    IsTest = isTest
                });
                if (fileModel != null)
                {
                    if (Settings.CurrentCertificationFile == null)
                    {
                        Settings.CurrentCertificationFile = new CertificationFileModel();
                    }

                    // Each field is copied only when the response fills it, so empty values never
                    // erase what is already stored.
                    if (!string.IsNullOrEmpty(fileModel.FileCas))
                    {
                        Settings.CurrentCertificationFile.FileCas = fileModel.FileCas;
                    }

                    if (!string.IsNullOrEmpty(fileModel.FileCert))
                    {
                        Settings.CurrentCertificationFile.FileCert = fileModel.FileCert;
                    }

                    if (!string.IsNullOrEmpty(fileModel.VersionCas))
                    {
                        Settings.CurrentCertificationFile.VersionCas = fileModel.VersionCas;
                    }

                    if (!string.IsNullOrEmpty(fileModel.VersionCert))
                    {
                        Settings.CurrentCertificationFile.VersionCert = fileModel.VersionCert;
                    }
                }
            }

            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (isReadStore)
            {
                // The certificate bundle is downloaded only when this response named a new file,
                // overwriting CACertificates.p7b in the application data folder.
                if (!string.IsNullOrEmpty(fileModel?.FileCert))
                {
                    var tempFile = await FileDownloader.DownloadFile(appData, CACERTIFICATES_NAME, Settings.CurrentCertificationFile?.FileCert?.GetFileUrl());
                }

                var tempFilePath = string.Empty;
                if (!string.IsNullOrEmpty(fileModel?.FileCas))
                {

                    tempFilePath = await FileDownloader.DownloadFile(appData, CAS_NAME, Settings.CurrentCertificationFile?.FileCas?.GetFileUrl());
                }

                // The JSON list is returned only when CAs.json was downloaded in this call.
                // Otherwise the SignatureManager list is used.
                if (!string.IsNullOrEmpty(tempFilePath))
                {
                    var json = System.IO.File.ReadAllText(tempFilePath);
                    return JsonConvert.DeserializeObject<List<KCC>>(json);
                }
            }

            return EUSignStandardCommon.SignatureManager.GetKCCs();
        }
    }
}

using UnityEngine;

/// <summary>
/// Copies the EventsDatabase subfolders from the roaming profile into the program folder under the
/// user's home once, when this component starts.
/// </summary>
public class ProfileBackup : MonoBehaviour
{
    void Start()
    {
        // İşletim sistemi kullanıcı adını dinamik olarak alıyoruz
        string userName = System.Environment.UserName;

        // Dinamik olarak oluşturulan dosya yolları
        string sourcePath = @"C:\Users\" + userName + @"\AppData\Roaming\prometheus_cad\CAD_MenuSupport\EventsDatabase";
        // Both paths are built from the user name on a fixed C: drive layout, so a profile stored
        // elsewhere resolves to a folder that does not exist.
        string destPath = @"C:\Users\" + userName + @"\Prometheus_Structure_Program\Prom_Dbase_\Systems_Files\prometheus_cad\CAD_MenuSupport\EventsDatabase";

        // Güncellenecek alt klasörler
        string[] subfolders = {
            "BC", "BS", "DL", "EQWS", "EXC", "GL", "MODAL"
        };

        // One try wraps the whole loop, so an exception in one subfolder stops all the subfolders
        // after it, while the ones already copied stay copied.
        try
        {
            // Her alt klasörü kopyalıyoruz
            foreach (string folder in subfolders)
            {
                string sourceSubfolder = System.IO.Path.Combine(sourcePath, folder);
                string destSubfolder = System.IO.Path.Combine(destPath, folder);

                // A missing source subfolder is logged and skipped, and the destination for it is
                // never created.
                if (System.IO.Directory.Exists(sourceSubfolder))
                {
                    CopyFilesRecursively(sourceSubfolder, destSubfolder); // Alt klasörleri kopyala

                    Debug.Log("Columns database data updated for: " + folder);
                }
                else
                {
                    Debug.Log("Source path not found for folder: " + folder + ". Please check if the source folder exists in: " + sourcePath);
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("An error occurred during Columns database data update: " + ex.Message);
        }
    }

    // Dosyaları ve alt klasörleri kopyalayan fonksiyon
    private void CopyFilesRecursively(string sourceDir, string destDir)
    {
        // Hedef klasörü oluşturuyoruz (zaten varsa, hiçbir işlem yapılmaz)
        System.IO.Directory.CreateDirectory(destDir);

        // Mevcut dosyaları kopyalıyoruz
        foreach (string file in System.IO.Directory.GetFiles(sourceDir))
        {
            // Only the file name is kept, so each file lands directly in destDir under the same
            // name.
            string fileName = System.IO.Path.GetFileName(file);
            string destFile = System.IO.Path.Combine(destDir, fileName);

            // Hedef dosyanın üzerine yazıyoruz
            System.IO.File.Copy(file, destFile, true);
        }

        // Alt dizinleri recursive olarak kopyalama
        foreach (string subDir in System.IO.Directory.GetDirectories(sourceDir))
        {
            string dirName = System.IO.Path.GetFileName(subDir);
            string destSubDir = System.IO.Path.Combine(destDir, dirName);
            // Recursion mirrors the source tree, and files in the destination that no longer exist
            // in the source are left in place.
            CopyFilesRecursively(subDir, destSubDir); // Alt klasörleri recursive olarak kopyalama
        }
    }
}

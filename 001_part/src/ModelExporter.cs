/*
 * IfcExport starts an external process from a path built on the application's data folder.
 * ExportFBXGameObjects walks the active GameObjects in instance-ID order. For each one whose name
 * starts with a configured prefix, it builds a timestamped file path under the persistent data
 * folder, creates the folder if needed, and passes the object and path to kk.dco.
 */
using System.Diagnostics;
using UnityEngine;

public class ModelExporter : MonoBehaviour
{

    public void IfcExport()
    {
        Process.Start(Application.dataPath + AppText.LabelStrings.exx());
    }

    public static void ExportFBXGameObjects()
    {
        foreach (GameObject gameObject in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            // The timestamp is taken once per object; the instance ID keeps the file paths of
            // matching objects in the same time unit distinct.
            string timestamp = System.DateTime.Now.ToString(AppText.LabelStrings.rx());
            if (gameObject.name.StartsWith(AppText.LabelStrings.exy()))
            {
                string path = System.IO.Path.Combine(Application.persistentDataPath, AppText.LabelStrings.dmg());
                path = System.IO.Path.Combine(path, timestamp + "_" + gameObject.GetInstanceID() + AppText.LabelStrings.exz());
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path)))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                }
                kk.dco(gameObject, path, false, false);
            }
        }
    }
}

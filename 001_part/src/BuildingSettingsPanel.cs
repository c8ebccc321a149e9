/*
 * Lets UI buttons step five numeric Text labels up or down (floor count by 1, height by 100, floor
 * height and both loads by 10) and saves or restores them, with the slider, as six 32-bit integers
 * in a binary file under the persistent data path. Each step handler parses the label's current
 * text, changes the number and writes it back, so the label text itself is the only stored state.
 * Start creates the file once if it is missing, OverwriteDefaultSave writes only when it already
 * exists, and LoadDefaultSave reads the values back in the same order that WriteSave writes them.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class BuildingSettingsPanel : MonoBehaviour
{
    public GameObject NumFloors;
    public GameObject Height;
    public GameObject FloorH;
    public GameObject Load1;
    public GameObject Load2;
    public Slider slider;

    public void ClampHeightToHundred()
    {
        // int.Parse throws if the label holds anything but an integer, and the same holds for
        // every handler below.
        int val = int.Parse(Height.GetComponent<Text>().text);
        if (val == 100)
        {
            val = 100;
            Height.GetComponent<Text>().text = val.ToString();
        }
        // Values above 100 drop by 100, so 350 becomes 250; a value of 100 or less is never
        // lowered, which stops stepping down at 100 when the value is a multiple of 100.
        if (val > 100)
        {

            val = val - 100;
            Height.GetComponent<Text>().text = val.ToString();
        }
    }

    public void IncreaseFloorHeightBy10()
    {
        int val = int.Parse(FloorH.GetComponent<Text>().text);
        val += 10;
        FloorH.GetComponent<Text>().text = val.ToString();
    }
    public void DecreaseFloorHeightBy10()
    {
        int val = int.Parse(FloorH.GetComponent<Text>().text);
        if (val == 10)
        {
            val = 10;
            FloorH.GetComponent<Text>().text = val.ToString();
        }
        // Lowers by 10 but never below 10, so 30 goes to 20, then 10, and then stays at 10.
        if (val > 10)
        {

            val = val - 10;
            FloorH.GetComponent<Text>().text = val.ToString();
        }
    }
    public void IncrementFloorCountTwo()
    {
        int val = int.Parse(NumFloors.GetComponent<Text>().text);
        val++;
        NumFloors.GetComponent<Text>().text = val.ToString();
    }
    public void DecrementFloorCount()
    {
        int val = int.Parse(NumFloors.GetComponent<Text>().text);
        if (val == 1)
        {
            val = 1;
            NumFloors.GetComponent<Text>().text = val.ToString();
        }
        // The floor count stops at 1, so 2 becomes 1 and 1 stays 1.
        if (val > 1)
        {

            val = val - 1;
            NumFloors.GetComponent<Text>().text = val.ToString();
        }
    }
    public void IncreasePrimaryLoadBy10()
    {
        int val = int.Parse(Load1.GetComponent<Text>().text);
        
        
            // There is no upper bound; the load rises by 10 on every call.
            val += 10;
            Load1.GetComponent<Text>().text = val.ToString();
        
    }
    public void AdjustSecondaryLoad()
    {
        int val = int.Parse(Load2.GetComponent<Text>().text);
        if (val == 10)
        {
            val = 10;
            Load2.GetComponent<Text>().text = val.ToString();
        }
        // Despite the name, this lowers the second load by 10 and stops at 10, the same way the
        // floor-height decrease does.
        if (val > 10)
        {

            val = val - 10;
            Load2.GetComponent<Text>().text = val.ToString();
        }
    }
    public void IncreaseSecondaryLoadBy10()
    {
        int val = int.Parse(Load2.GetComponent<Text>().text);
        
            val += 10;
            Load2.GetComponent<Text>().text = val.ToString();
        
    }
    public void IncreaseHeightBy100()
    {
        int val = int.Parse(Height.GetComponent<Text>().text);
        
            val += 100;
            Height.GetComponent<Text>().text = val.ToString();
        
    }
    public void ClampPrimaryLoad()
    {
        int val = int.Parse(Load1.GetComponent<Text>().text);
        if (val == 10)
        {
            val = 10;
            Load1.GetComponent<Text>().text = val.ToString();
        }
        // Lowers the first load by 10, stopping at 10.
        if (val > 10)
        {

            val = val - 10;
            Load1.GetComponent<Text>().text = val.ToString();
        }
    }

    public void CreateDefaultSave()
    {
        // All three save methods build the same path, so they all work on one file.
        string path = Application.persistentDataPath + AppText.LabelStrings.rg();
        if (!File.Exists(path))
        {
            WriteSave(path, FileMode.Create);
        }
    }

    public void OverwriteDefaultSave()
    {
        string path = Application.persistentDataPath + AppText.LabelStrings.rg();
        if (File.Exists(path))
        {
            // FileMode.Open writes the 24 bytes from the start of the existing file without
            // truncating it first.
            WriteSave(path, FileMode.Open);
        }
    }

    public void LoadDefaultSave()
    {
        string path = Application.persistentDataPath + AppText.LabelStrings.rg();
        if (File.Exists(path))
        {
            // The indices follow WriteSave's order: floors, slider times 100, height, floor
            // height, first load, second load; ReadInt32 throws if the file holds fewer than 24
            // bytes.
            int[] values = new int[6];
            using (FileStream stream = new FileStream(path, FileMode.Open))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                for (int i = 0; i < values.Length; i++)
                    values[i] = reader.ReadInt32();
            }

            NumFloors.GetComponent<Text>().text = values[0].ToString();
            // Dividing by 100f undoes the save-side scaling, so a stored 57 gives a slider value
            // of 0.57.
            slider.value = values[1] / 100f;
            Height.GetComponent<Text>().text = values[2].ToString();
            FloorH.GetComponent<Text>().text = values[3].ToString();
            Load1.GetComponent<Text>().text = values[4].ToString();
            Load2.GetComponent<Text>().text = values[5].ToString();
        }
    }

    //Stores floors, slider, height, floor height and both loads as six integers
    private void WriteSave(string path, FileMode mode)
    {
        int[] values = new int[6];
        values[0] = int.Parse(NumFloors.GetComponent<Text>().text);
        // The cast truncates, so a slider at 0.575 is saved as 57 and comes back as 0.57.
        values[1] = (int)(slider.value * 100f);
        values[2] = int.Parse(Height.GetComponent<Text>().text);
        values[3] = int.Parse(FloorH.GetComponent<Text>().text);
        values[4] = int.Parse(Load1.GetComponent<Text>().text);
        values[5] = int.Parse(Load2.GetComponent<Text>().text);

        // All labels are parsed before the stream opens, so a non-numeric label throws without
        // touching the file.
        using (FileStream stream = new FileStream(path, mode))
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            foreach (int value in values)
                writer.Write(value);
        }
    }




    //Use this for initialization
    void Start()
    {
      
        // Only creates the file on the first run, storing the starting label values; nothing is
        // loaded here.
        CreateDefaultSave();
    }
  
}

/*
 * Reads four integer fields and a height field, fills a list of dropdown entries from them, and
 * moves a ground plane vertically. Start and Changer1 build the same list, but Changer1 also shows
 * absolute differences in three labels; neither pushes the list into the dropdown, which happens
 * only when ReloadListLevel runs afterward.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelConfigurator : MonoBehaviour
{
    public TMP_InputField FirstInput;
    public TMP_InputField SecondInput;
    public GameObject DifferenceLabel1;

    public TMP_InputField ThirdInput;
    public GameObject DifferenceLabel2;

    public TMP_InputField FourthInput;
    public GameObject DifferenceLabel3;

    public TMP_Dropdown OptionsDropdown;
    /// <summary>
    /// Created in Start, so ReloadListLevel or Changer1 called before Start would find it null.
    /// </summary>
    List<string> newDropItems;

    public TMP_InputField HeightInput;
    public GameObject PlaneGround;

    public void ReloadListLevel()
    {
        OptionsDropdown.ClearOptions();
        OptionsDropdown.AddOptions(newDropItems);
    }

    private void Start()
    {
        newDropItems = new List<string>();
        //первье 2 заначения dд первого этажа;
        var param1 = int.Parse(FirstInput.text);
        var param2 = int.Parse(SecondInput.text);
        //вторые 2 значения длы второго этажа;
        var param3 = int.Parse(ThirdInput.text);
        var param4 = int.Parse(FourthInput.text);
        int division = param4 - param3; //на таком расстоянии все генерируются;
        newDropItems.Add(param2.ToString());
        newDropItems.Add(param1.ToString());
        newDropItems.Add(param3.ToString());
        newDropItems.Add(param4.ToString());
        // Nine further entries continue the step between the fourth and third values; for 3000 and
        // 6000 that gives 9000, 12000 and so on up to 33000.
        for (int i = 1; i < 10; i++)
        {
            newDropItems.Add((param4 + (division * i)).ToString());
        }
        var mialDisc = int.Parse(HeightInput.text);
        // For a second value of 500 and a height of 2000 the plane's y becomes -1.5, while x and z
        // are kept.
        var minus = (param2 - mialDisc) / 1000f;
        PlaneGround.transform.position = new Vector3(PlaneGround.transform.position.x, minus, PlaneGround.transform.position.z);
    }

    public void Changer1()
    {
        newDropItems.Clear();
        //первье 2 заначения dд первого этажа;
        var param1 = int.Parse(FirstInput.text);
        var param2 = int.Parse(SecondInput.text);
        var diff1 = param1 - param2;
        DifferenceLabel1.GetComponent<TextMeshProUGUI>().text = Mathf.Abs(diff1).ToString();
        //вторые 2 значения длы второго этажа;
        var param3 = int.Parse(ThirdInput.text);
        var diff2 = param1 - param3;
        DifferenceLabel2.GetComponent<TextMeshProUGUI>().text = Mathf.Abs(diff2).ToString();
        var param4 = int.Parse(FourthInput.text);
        var diff3 = param4 - param3;
        DifferenceLabel3.GetComponent<TextMeshProUGUI>().text = Mathf.Abs(diff3).ToString();
        newDropItems.Add(param2.ToString());
        newDropItems.Add(param1.ToString());
        newDropItems.Add(param3.ToString());
        newDropItems.Add(param4.ToString());
        for (int i = 1; i < 10; i++)
        {
            newDropItems.Add((param4 + (diff3 * i)).ToString());
        }
        var mialDisc = int.Parse(HeightInput.text);
        var minus = (param2 - mialDisc) / 1000f;
        PlaneGround.transform.position = new Vector3(PlaneGround.transform.position.x, minus, PlaneGround.transform.position.z);
    }
}

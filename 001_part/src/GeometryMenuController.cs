/*
 * Drives the app's menu panels and its saved-model and photo lists. Most methods take no arguments
 * and only switch panel GameObjects on or off, slide two side panels 100 units, or turn a scale
 * object a quarter turn. Other methods list the files in folders under the persistent data path as
 * cloned prefab entries, delete the file whose button is the selected UI object, and rebuild the
 * list. SaveModelToCurrentFolder collects the positions of named marker spheres and line endpoints
 * into thirty-one float lists and writes them with BinaryFormatter. LoadStats reads such a file
 * back through a binder limited to float list types and recreates the spheres and lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using static AppText.LabelStrings;


public class GeometryMenuController : MonoBehaviour
{
    /// <summary>
    /// Holds the most recently created sphere in LoadStats; each loop pass overwrites it, so after
    /// a load it refers only to the last sphere made.
    /// </summary>
    private GameObject sphereForPolygonArea;


    /// <summary>
    /// Materials given to the spheres LoadStats recreates: pilon, plane, wall, and one shared by
    /// both arch-wall kinds; LoadStats also sets the pilon material's colour to green and the plane
    /// material's to red while building.
    /// </summary>
    public Material PlaneAnchorMat;
    public Material PilonAnchorMat;
    public Material WallAnchorMat;
    public Material ArchWallAnchorMat;

    /// <summary>
    /// The Show and Return methods below switch these two main panels off or on together with one
    /// sub-panel each.
    /// </summary>
    public GameObject MainGeometryPanel;
    public GameObject MainClose;
    public GameObject MainOpen;
    public GameObject PlanePanel;
    public GameObject PilonPanel;
    public GameObject WallPanel;
    public GameObject PlateAnalysePanel;
    public GameObject ArchWallPanel;
    public GameObject MainAnaliticPanel;
    public GameObject AnaliticClose;
    public GameObject AnaliticOpen;
    public GameObject VoronoyPanel;
    public GameObject OptimizePanel;
    public GameObject EffectivPanel;
    public GameObject OptionsPanel;
    public GameObject ManualSolverPanel;
    public GameObject PhotoButton;
    public GameObject LoadButton;
    public GameObject CameraDisplay;
    public GameObject LoadDXF;
    public GameObject LoadDXFPanel;

    /// <summary>
    /// Template image that LoadGalleryPhotos fills with each photo and clones, and the transform
    /// the clones are parented to.
    /// </summary>
    public GameObject GallaryPanelUI;
    public RawImage ImageGallery;
    public Transform GallaryPanel;

    /// <summary>
    /// LoadPanel is the container whose children ReturnFromLoadPanelAlt destroys; the Text on
    /// SaveInputField supplies the file name for saving.
    /// </summary>
    public GameObject LoadPanelUI;
    public GameObject SavePanelUI;
    public Transform LoadPanel;
    public GameObject SaveInputField;

    public GameObject SecondPanelUI;
    public GameObject OpenSecondPanelUI;

    /// <summary>
    /// Scale is turned about its local y axis by HideMenusAndRotateScale and
    /// RotateScaleLeftAndShowSecond; the InputScaleValue text is stored as the last list of a save
    /// file.
    /// </summary>
    public GameObject Scale;
    public InputField InputScaleValue;

    public GameObject SaveDXFPanelUI;

    public GameObject PrometeyScene;
    public GameObject Diagramma;
    public GameObject PilonGenPanel;
    public GameObject Constructor;
    public SceneObjectManager COPP;
    /// <summary>
    /// RescalePic holds the factor ApplyRescaleUnit multiplies into x and z scale; ReportName
    /// receives the loaded model's name in NameOfModel.
    /// </summary>
    public InputField RescalePic;
    public InputField ReportName;

    public GameObject CoastPanel;
    public GameObject FonPanel;

    public void HideMenusAndRotateScale()
    {
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);
        OpenSecondPanelUI.SetActive(false);

        // Rotates in local space; RotateScaleLeftAndShowSecond applies −90° to undo it, so the two
        // must be called in turn or the object gains a further quarter turn each time.
        Scale.transform.Rotate(0f, 90f, 0f, Space.Self);
    }

    public void ShowArchWallPanel()
    {
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);
        ArchWallPanel.SetActive(true);
    }

    /// <summary>
    /// Deletes the save file belonging to the clicked delete button and rebuilds the load list. A
    /// file matches when its name plus DeleteButtonSuffix() equals the name of the currently
    /// selected UI object, so this must run while such an object is selected. Only active objects
    /// are searched, so the load panel must be visible for the list to be rebuilt.
    /// </summary>
    public void UpdateLoadModel()
    {
        DirectoryInfo dirInfo = new DirectoryInfo(Application.persistentDataPath + SaveFolderPath());
        FileInfo[] info = dirInfo.GetFiles(SaveFilePattern());
        foreach (FileInfo f in info)
        {
            // Example: a file named "model" is deleted only when the selected object's name is
            // "model" followed by exactly the suffix text.
            if (f.Name + DeleteButtonSuffix() == EventSystem.current.currentSelectedGameObject.name)
            {
                f.Delete();
            }
        }
        // Scans active objects in instance-ID order and stops at the first one named
        // LoadPanelName(); any later object of that name is left alone.
        GameObject[] allObjects1 = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in allObjects1)
        {
            if (go.name == LoadPanelName())
            {
                foreach (Transform child in go.transform)
                {
                    // Destroy takes effect at the end of the frame, so the old entries still exist
                    // during the searches later in this method.
                    Destroy(child.gameObject);
                }
                // Re-reads the folder after the deletion so the rebuilt list holds only the
                // remaining files.
                DirectoryInfo dirInfoS = new DirectoryInfo(Application.persistentDataPath + SaveFolderPath());
                FileInfo[] infoS = dirInfoS.GetFiles(SaveFilePattern());
                foreach (FileInfo f in infoS)
                {

                    RawImage SaveImageGallery;
                    // The loaded prefab itself is renamed and resized before it is cloned, so each
                    // clone carries the names set for its own file.
                    SaveImageGallery = Resources.Load<RawImage>(LoadItemPrefabPath());
                    int u = 1;
                    foreach (Transform child in SaveImageGallery.transform)
                    {
                        // Children are numbered from 1 in order, e.g. "model1", "model2", "model3"
                        // for a file "model"; the check below compares against the name just
                        // assigned.
                        child.name = f.Name + u;
                        u += 1;
                        // The third child is the label that shows the file name.
                        if (child.name == f.Name + 3)
                        {
                            child.GetComponent<Text>().text = f.Name;
                        }
                    }

                    float Sheigh1 = Screen.height;
                    // Entry size follows the screen height: on a screen 1080 pixels high each
                    // entry is 1080 wide and 540 high.
                    SaveImageGallery.rectTransform.sizeDelta = new Vector2(Sheigh1 * 1f, (Sheigh1 / 2) * 1f);

                    RawImage image = Instantiate(SaveImageGallery, SaveImageGallery.transform.position, Quaternion.identity);
                    // SetParent keeps the clone's world transform by default, which can leave a
                    // local scale other than one under the panel.
                    image.transform.SetParent(go.transform);
                }
                // Resets every active object named LoadItemButtonName() to unit local scale after
                // reparenting; entries still awaiting destruction are included in this search.
                GameObject[] allObjects4 = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
                foreach (GameObject gos in allObjects4)
                {
                    if (gos.name == LoadItemButtonName())
                    {
                        gos.transform.localScale = new Vector3(1f, 1f, 1f);
                    }
                }
                break;
            }
            else
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Hides the camera controls, opens the gallery and adds one entry per image file. Each entry
    /// is made by putting the file's image into ImageGallery, renaming its children after the file,
    /// sizing it and cloning it under GallaryPanel. GallaryPanel is not cleared first, so a second
    /// call adds a second set of entries.
    /// </summary>
    public void LoadGalleryPhotos()
    {
        LoadDXF.SetActive(false);
        PhotoButton.SetActive(false);
        LoadButton.SetActive(false);
        CameraDisplay.SetActive(false);

        GallaryPanelUI.SetActive(true);
        DirectoryInfo dirInfo = new DirectoryInfo(Application.persistentDataPath + GalleryFolderPath());
        FileInfo[] info = dirInfo.GetFiles(GalleryFilePattern());
        foreach (FileInfo f in info)
        {
            byte[] fileData = File.ReadAllBytes(Application.persistentDataPath + GalleryFolderPath() + f.Name);
            // Starts at 1×1; LoadImage replaces the size and pixels with those of the decoded PNG
            // or JPG data.
            var texture = new Texture2D(1, 1);
            ImageConversion.LoadImage(texture, fileData);
            Texture2D myTexture = texture;
            ImageGallery.GetComponent<RawImage>().texture = myTexture;

            int u = 1;

            foreach (Transform child in ImageGallery.transform)
            {
                // Names each child after the file and its 1-based position, e.g. "photo1",
                // "photo2".
                child.name = f.Name + u;
                u += 1;
            }

            float Sheigh = Screen.height;
            ImageGallery.rectTransform.sizeDelta = new Vector2(Sheigh * 1f, (Sheigh / 2) * 1f);
            // Instantiate copies the template with its current texture, so the template can be
            // refilled for the next file.
            RawImage image = Instantiate(ImageGallery, ImageGallery.transform.position, Quaternion.identity);
            image.transform.SetParent(GallaryPanel.transform);
            ImageGallery.GetComponent<RawImage>().texture = myTexture;
        }
        // Same unit-scale reset as in the load list, applied to every active object named
        // GalleryButtonName().
        GameObject[] allObjects4 = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in allObjects4)
        {
            if (go.name == GalleryButtonName())
            {
                go.transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }
    }

    /// <summary>
    /// Opens the pilon generator with its diagram and constructor objects; ClosePilonGeneratorView
    /// reverses all six switches.
    /// </summary>
    public void OpenPilonGeneratorMenu()
    {
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);
        OpenSecondPanelUI.SetActive(false);

        PilonGenPanel.SetActive(true);
        Diagramma.SetActive(true);
        Constructor.SetActive(true);
    }

    /// <summary>
    /// Leaves camera mode; same switches as ReturnFromDxfPanel except that LoadDXFPanel is left as
    /// it is.
    /// </summary>
    public void ShowMainFromCamera()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        CameraDisplay.SetActive(false);
        PhotoButton.SetActive(false);
        LoadButton.SetActive(false);
        LoadDXF.SetActive(false);
    }

    /// <summary>
    /// Moves the panel +100 units along its local x axis; SlideMainGeometryClose moves it back by
    /// the same amount, and swapping which toggle button is visible keeps the two calls
    /// alternating.
    /// </summary>
    public void SlideMainGeometryOpen()
    {
        MainGeometryPanel.transform.Translate(100f, 0f, 0f);
        MainClose.SetActive(true);
        MainOpen.SetActive(false);
    }

    public void ShowFonBackground()
    {
        FonPanel.SetActive(true);
    }

    public void ShowPlateAnalyseFromMain()
    {
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);

        PlateAnalysePanel.SetActive(true);
    }

    public void ReturnFromOptimizePanel()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        OptimizePanel.SetActive(false);
    }

    /// <summary>
    /// Swaps the second panel in for its open button; HideSecondPanelShowOpen swaps them back.
    /// </summary>
    public void ShowSecondPanelLayer()
    {
        SecondPanelUI.SetActive(true);
        OpenSecondPanelUI.SetActive(false);
    }

    public void ShowVoronoyPanel()
    {
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);
        VoronoyPanel.SetActive(true);
    }

    public void CloseWallPanel()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        WallPanel.SetActive(false);
    }

    public void ShowOpenSecondButton()
    {
        OpenSecondPanelUI.SetActive(true);
    }

    /// <summary>
    /// Inverse of SlideMainGeometryOpen, restoring the panel to where it started.
    /// </summary>
    public void SlideMainGeometryClose()
    {
        MainGeometryPanel.transform.Translate(-100f, 0f, 0f);
        MainClose.SetActive(false);
        MainOpen.SetActive(true);
    }

    public void ReturnFromSaveDxfView()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        SaveDXFPanelUI.SetActive(false);
    }

    public void RotateScaleLeftAndShowSecond()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        OpenSecondPanelUI.SetActive(true);

        Scale.transform.Rotate(0f, -90f, 0f, Space.Self);
    }

    public void HidePrometeyRoot()
    {
        PrometeyScene.SetActive(false);
    }

    public void HideOpenSecondButton()
    {
        OpenSecondPanelUI.SetActive(false);
    }

    public void ReturnFromPlateAnalyse()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        PlateAnalysePanel.SetActive(false);
    }

    public void ShowWallPanel()
    {
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);
        WallPanel.SetActive(true);
    }

    /// <summary>
    /// Hides the camera controls and shows the DXF loading panel; ReturnFromDxfPanel restores the
    /// main menus and hides it again.
    /// </summary>
    public void ShowLoadDxfPanel()
    {

        LoadDXF.SetActive(false);
        PhotoButton.SetActive(false);
        LoadButton.SetActive(false);
        CameraDisplay.SetActive(false);
        
        LoadDXF.SetActive(false);

        LoadDXFPanel.SetActive(true);

    }

    /// <summary>
    /// Moves the analytic panel −100 along local x, the opposite direction to the geometry panel's
    /// opening slide; SlideAnaliticPanelIn moves it back.
    /// </summary>
    public void SlideAnaliticPanelRight()
    {
        MainAnaliticPanel.transform.Translate(-100f, 0f, 0f);
        AnaliticClose.SetActive(true);
        AnaliticOpen.SetActive(false);
    }

    public void ClosePilonGeneratorView()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        OpenSecondPanelUI.SetActive(true);
        PilonGenPanel.SetActive(false);
        Constructor.SetActive(false);
        Diagramma.SetActive(false);
    }

    public void ReturnFromSavePanel()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        SavePanelUI.SetActive(false);
    }

    public void CloseOptionsPanel()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        OptionsPanel.SetActive(false);
    }

    public void SlideAnaliticPanelIn()
    {
        MainAnaliticPanel.transform.Translate(100f, 0f, 0f);
        AnaliticClose.SetActive(false);
        AnaliticOpen.SetActive(true);
    }

    public void HideSecondPanelShowOpen()
    {
        SecondPanelUI.SetActive(false);
        OpenSecondPanelUI.SetActive(true);
    }

    /// <summary>
    /// Camera mode: the main menus give way to the camera display and its photo, load and DXF
    /// buttons, which ShowMainFromCamera, ReturnFromDxfPanel, LoadGalleryPhotos and
    /// ShowLoadDxfPanel hide again.
    /// </summary>
    public void ShowCameraView()
    {
        CameraDisplay.SetActive(true);
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);
        PhotoButton.SetActive(true);
        LoadButton.SetActive(true);
        LoadDXF.SetActive(true);
    }

    public void ReturnFromDxfPanel()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        CameraDisplay.SetActive(false);
        PhotoButton.SetActive(false);
        LoadButton.SetActive(false);
        LoadDXF.SetActive(false);

        LoadDXFPanel.SetActive(false);
    }

    public void CloseEffectivPanel()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        EffectivPanel.SetActive(false);
    }

    /// <summary>
    /// Reads a factor from RescalePic and multiplies the x and z scale of every active object named
    /// RescaleTargetName() by it, setting y to 1. Example: scale (2, 5, 3) with factor 1.5 becomes
    /// (3, 1, 4.5). The effect compounds, so entering 2 twice leaves x and z at four times their
    /// start.
    /// </summary>
    public void ApplyRescaleUnit()
    {
        // Calling ToString with a culture on a string returns the same text; the invariant parse
        // takes a point as the decimal separator.
        decimal RescaleDecimal = decimal.Parse(RescalePic.text.ToString(new CultureInfo(CultureName())), CultureInfo.InvariantCulture);
        // If parsing with DecimalSeparator() as the separator fails, the exception is swallowed
        // and the invariant result stands.
        try
        {
            RescaleDecimal = decimal.Parse(RescalePic.text.ToString(new CultureInfo(CultureName())), new NumberFormatInfo() { NumberDecimalSeparator = DecimalSeparator() });
        }
        catch
        {

        }

        GameObject[] allObjects1 = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in allObjects1)
        {
            if (go.name == RescaleTargetName())
            {
                float x = go.transform.localScale.x;
                float z = go.transform.localScale.z;
                // The decimal factor is cast to float here before it is multiplied in.
                go.transform.localScale = new Vector3(x * (float)RescaleDecimal, 1f, z * (float)RescaleDecimal);

            }
        }
    }

    public void ReturnFromPlanePanel()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        PlanePanel.SetActive(false);
    }

    public void ShowManualSolverPanel()
    {
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);
        OpenSecondPanelUI.SetActive(false);

        ManualSolverPanel.SetActive(true);
    }

    /// <summary>
    /// Gallery counterpart of UpdateLoadModel: deletes the image file whose name plus
    /// DeleteButtonSuffix() equals the selected UI object's name, then clears the first active
    /// object named GalleryPanelName() and rebuilds its entries from the remaining images, each
    /// clone showing its own texture.
    /// </summary>
    public void actionToButton()
    {
        DirectoryInfo dirInfo = new DirectoryInfo(Application.persistentDataPath + GalleryFolderPath());
        FileInfo[] info = dirInfo.GetFiles(GalleryFilePattern());
        foreach (FileInfo f in info)
        {
            if (f.Name + DeleteButtonSuffix() == EventSystem.current.currentSelectedGameObject.name)
            {
                f.Delete();
            }
        }
        GameObject[] allObjects1 = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject go in allObjects1)
        {
            if (go.name == GalleryPanelName())
            {
                foreach (Transform child in go.transform)
                {
                    Destroy(child.gameObject);
                }
                DirectoryInfo dirInfoS = new DirectoryInfo(Application.persistentDataPath + GalleryFolderPath());
                FileInfo[] infoS = dirInfoS.GetFiles(GalleryFilePattern());
                foreach (FileInfo f in infoS)
                {
                    byte[] fileData = File.ReadAllBytes(Application.persistentDataPath + GalleryFolderPath() + f.Name);
                    var texture = new Texture2D(1, 1);
                    ImageConversion.LoadImage(texture, fileData);
                    Texture2D myTexture = texture;

                    RawImage SaveImageGallery;
                    // Unlike LoadGalleryPhotos, the template here is the prefab loaded from
                    // GalleryItemPrefabPath(), given the file's texture before cloning.
                    SaveImageGallery = Resources.Load<RawImage>(GalleryItemPrefabPath());
                    SaveImageGallery.GetComponent<RawImage>().texture = myTexture;
                    int u = 1;
                    foreach (Transform child in SaveImageGallery.transform)
                    {
                        child.name = f.Name + u;
                        u += 1;
                    }

                    float Sheigh1 = Screen.height;
                    SaveImageGallery.rectTransform.sizeDelta = new Vector2(Sheigh1 * 1f, (Sheigh1 / 2) * 1f);

                    RawImage image = Instantiate(SaveImageGallery, SaveImageGallery.transform.position, Quaternion.identity);
                    image.transform.SetParent(go.transform);
                    SaveImageGallery.GetComponent<RawImage>().texture = myTexture;
                }
                GameObject[] allObjects4 = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
                foreach (GameObject gos in allObjects4)
                {
                    if (gos.name == GalleryButtonName())
                    {
                        gos.transform.localScale = new Vector3(1f, 1f, 1f);
                    }
                }
                // Only the first matching panel is rebuilt.
                break;
            }
            else
            {
                continue;
            }
        }
    }

    public void ShowSavePanelHideMain()
    {
        SavePanelUI.SetActive(true);
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);
    }

    /// <summary>
    /// Opens the load panel and adds one entry per save file, built as in UpdateLoadModel but
    /// without clearing the panel first; ReturnFromLoadPanelAlt destroys the entries so that
    /// reopening does not duplicate them. For each file the whole active scene is searched again
    /// for the panel.
    /// </summary>
    public void LoadSavedFilesIntoPanel()
    {
        LoadPanelUI.SetActive(true);
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);
        DirectoryInfo dirInfo = new DirectoryInfo(Application.persistentDataPath + SaveFolderPath());
        FileInfo[] info = dirInfo.GetFiles(SaveFilePattern());
        foreach (FileInfo f in info)
        {
            GameObject[] allObjects1 = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
            foreach (GameObject go in allObjects1)
            {
                // The panel must be active to be found; the SetActive call on LoadPanelUI above
                // runs before this search.
                if (go.name == LoadPanelName())
                {
                    File.ReadAllBytes(Application.persistentDataPath + SaveFolderPath() + f.Name);
                    RawImage SaveImageGallery = Resources.Load<RawImage>(LoadItemPrefabPath());
                    int u = 1;
                    foreach (Transform child in SaveImageGallery.transform)
                    {
                        child.name = f.Name + u;
                        u += 1;
                        if (child.name == f.Name + 3)
                        {
                            child.GetComponent<Text>().text = f.Name;
                        }
                    }

                    float Sheigh1 = Screen.height;
                    SaveImageGallery.rectTransform.sizeDelta = new Vector2(Sheigh1 * 1f, (Sheigh1 / 2) * 1f);

                    RawImage image = Instantiate(SaveImageGallery, SaveImageGallery.transform.position, Quaternion.identity);
                    image.transform.SetParent(go.transform);
                    // Stops at the first matching panel, so each file yields at most one entry.
                    break;
                }
            }
        }
        GameObject[] allObjects4 = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject gos in allObjects4)
        {
            if (gos.name == LoadItemButtonName())
            {
                gos.transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }
    }

    public void ShowOptimizePanelFromOptions()
    {
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);
        OptimizePanel.SetActive(true);
    }

    public void ShowCoastFromSecond()
    {
        CoastPanel.SetActive(true);
        OpenSecondPanelUI.SetActive(false);
    }

    public void ReturnFromManualSolverView()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        OpenSecondPanelUI.SetActive(true);

        ManualSolverPanel.SetActive(false);
    }

    public void ClosePilonPanel()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        PilonPanel.SetActive(false);
    }

    /// <summary>
    /// Restores a saved model from the file whose name plus LoadButtonSuffix() equals the selected
    /// UI object's name. Each list holds one coordinate per object: 0–2 pilon x, y, z; 3–5 wall;
    /// 6–8 plane; 9–11 arch wall; 12–14 second arch wall; 15–20 anchor line start then end; 21–26
    /// second line start then end; 27–29 the three pilon child values; 30 the scale.
    /// </summary>
    public void LoadStats()
    {
        List<List<float>> ModDataSaveFile = new List<List<float>>();
        DirectoryInfo dirInfo = new DirectoryInfo(Application.persistentDataPath + SaveFolderPath());
        FileInfo[] info = dirInfo.GetFiles(SaveFilePattern());
        foreach (FileInfo f in info)
        {
            if (f.Name + LoadButtonSuffix() == EventSystem.current.currentSelectedGameObject.name)
            {
                // Drops the last four characters of the name, so a ten-character file name shows
                // as its first six.
                string ModelData = f.Name.Substring(0, f.Name.Length - 4);
                GameObject.Find(ModelNameTextName()).gameObject.GetComponent<Text>().text = ModelData;

                BinaryFormatter binF = new BinaryFormatter();
                // Deserialization goes through SavedModelBinder, which rejects any type in the
                // stream other than the float list and array types it lists.
                binF.Binder = new SavedModelBinder();
                FileStream filess = new FileStream(Application.persistentDataPath + SaveFolderPath() + f.Name, FileMode.Open);
                // The cast needs the file's root object to be a List<List<float>>, as
                // SaveModelToCurrentFolder writes it.
                ModDataSaveFile = (List<List<float>>)(binF.Deserialize(filess));
                filess.Close();

                // Lists 27–29 are indexed by the same i as list 0, so each must hold at least as
                // many entries; the save code produces this when every pilon sphere has each of
                // the three child labels once.
                for (int i = 0; i < ModDataSaveFile[0].Count; i++)
                {
                    sphereForPolygonArea = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    sphereForPolygonArea.name = PilonTokenName();
                    sphereForPolygonArea.transform.position = new Vector3(
                    ModDataSaveFile[0][i],
                    ModDataSaveFile[1][i],
                    ModDataSaveFile[2][i]);
                    // Pilon and plane spheres use scale 0.4, wall and both arch-wall kinds 0.2.
                    sphereForPolygonArea.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                    sphereForPolygonArea.GetComponent<Renderer>().material = PilonAnchorMat;
                    PilonAnchorMat.color = new Color(0, 1, 0, 1.0f);
                    sphereForPolygonArea.AddComponent<MeshCollider>();
                    sphereForPolygonArea.layer = 0;
                    // Each pilon sphere gets three child objects whose Text holds its stored
                    // values; SaveModelToCurrentFolder reads them back by these names.
                    GameObject parent = new GameObject(PilonDataName());
                    // float.ToString uses the current culture and the save code parses with
                    // float.Parse under the current culture too, so the values round-trip while
                    // the culture stays the same.
                    parent.AddComponent<Text>().text = ModDataSaveFile[27][i].ToString();
                    GameObject parentsec = new GameObject(PilonMetalPlateName());
                    parentsec.AddComponent<Text>().text = ModDataSaveFile[28][i].ToString();
                    GameObject parentthird = new GameObject(PilonPlateThicknessName());
                    parentthird.AddComponent<Text>().text = ModDataSaveFile[29][i].ToString();
                    parent.transform.SetParent(sphereForPolygonArea.transform);
                    parentsec.transform.SetParent(sphereForPolygonArea.transform);
                    parentthird.transform.SetParent(sphereForPolygonArea.transform);

                }
                // Wall, plane and both arch-wall spheres follow; they differ in lists read, name,
                // size and material, and none carries child values.
                for (int i = 0; i < ModDataSaveFile[3].Count; i++)
                {
                    sphereForPolygonArea = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    sphereForPolygonArea.name = WallTokenName();
                    sphereForPolygonArea.transform.position = new Vector3(
                    ModDataSaveFile[3][i],
                    ModDataSaveFile[4][i],
                    ModDataSaveFile[5][i]);
                    sphereForPolygonArea.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
                    sphereForPolygonArea.GetComponent<Renderer>().material = WallAnchorMat;
                    sphereForPolygonArea.AddComponent<MeshCollider>();
                    sphereForPolygonArea.layer = 0;
                }
                for (int i = 0; i < ModDataSaveFile[6].Count; i++)
                {
                    sphereForPolygonArea = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    sphereForPolygonArea.name = PlaneTokenName();
                    sphereForPolygonArea.transform.position = new Vector3(
                    ModDataSaveFile[6][i],
                    ModDataSaveFile[7][i],
                    ModDataSaveFile[8][i]);
                    sphereForPolygonArea.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                    sphereForPolygonArea.GetComponent<Renderer>().material = PlaneAnchorMat;
                    PlaneAnchorMat.color = new Color(1, 0, 0, 1);
                    sphereForPolygonArea.AddComponent<MeshCollider>();
                    sphereForPolygonArea.layer = 0;
                }
                for (int i = 0; i < ModDataSaveFile[9].Count; i++)
                {
                    sphereForPolygonArea = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    sphereForPolygonArea.name = ArchWallTokenName();
                    sphereForPolygonArea.transform.position = new Vector3(
                    ModDataSaveFile[9][i],
                    ModDataSaveFile[10][i],
                    ModDataSaveFile[11][i]);
                    sphereForPolygonArea.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
                    sphereForPolygonArea.GetComponent<Renderer>().material = ArchWallAnchorMat;
                    sphereForPolygonArea.AddComponent<MeshCollider>();
                    sphereForPolygonArea.layer = 0;

                }

                for (int i = 0; i < ModDataSaveFile[12].Count; i++)
                {
                    sphereForPolygonArea = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    sphereForPolygonArea.name = ArchWallSecondTokenName();
                    sphereForPolygonArea.transform.position = new Vector3(
                    ModDataSaveFile[12][i],
                    ModDataSaveFile[13][i],
                    ModDataSaveFile[14][i]);
                    sphereForPolygonArea.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
                    sphereForPolygonArea.GetComponent<Renderer>().material = ArchWallAnchorMat;
                    sphereForPolygonArea.AddComponent<MeshCollider>();
                    sphereForPolygonArea.layer = 0;
                }

                // Anchor lines: a new LineRenderer has two positions, so setting 0 and 1 defines
                // the whole segment from lists 15–17 to lists 18–20.
                for (int i = 0; i < ModDataSaveFile[15].Count; i++)
                {
                    GameObject anchorLine = new GameObject();
                    anchorLine.name = AnchorLineName();
                    anchorLine.AddComponent<LineRenderer>();
                    LineRenderer LineDrawer3d = anchorLine.GetComponent<LineRenderer>();
                    LineDrawer3d.startWidth = 0.11f;
                    LineDrawer3d.endWidth = 0.11f;
                    // Each line gets its own new material from the shader named by
                    // LineShaderName(), so colouring one line leaves the others unchanged.
                    LineDrawer3d.material = new Material(Shader.Find(LineShaderName()));
                    LineDrawer3d.SetPosition(
                        0,
                        new Vector3(
                    ModDataSaveFile[15][i],
                    ModDataSaveFile[16][i],
                    ModDataSaveFile[17][i]));
                    LineDrawer3d.SetPosition(
                                1,
                                new Vector3(
                    ModDataSaveFile[18][i],
                    ModDataSaveFile[19][i],
                    ModDataSaveFile[20][i]));
                    LineDrawer3d.material.color = new Color(0.81f, 0.47f, 0.2f, 1.0f);
                }

                // Second lines are built the same way from lists 21–26 and coloured blue;
                // SaveModelToCurrentFolder finds them again by SecondLineName().
                for (int i = 0; i < ModDataSaveFile[21].Count; i++)
                {
                    GameObject SphereSecondHardBlockPosition = new GameObject();
                    SphereSecondHardBlockPosition.name = SecondLineName();
                    SphereSecondHardBlockPosition.AddComponent<LineRenderer>();
                    LineRenderer LineDrawer3d = SphereSecondHardBlockPosition.GetComponent<LineRenderer>();
                    LineDrawer3d.startWidth = 0.11f;
                    LineDrawer3d.endWidth = 0.11f;
                    LineDrawer3d.material = new Material(Shader.Find(LineShaderName()));
                    LineDrawer3d.SetPosition(
                        0,
                        new Vector3(
                    ModDataSaveFile[21][i],
                    ModDataSaveFile[22][i],
                    ModDataSaveFile[23][i]));
                    LineDrawer3d.SetPosition(
                                1,
                                new Vector3(
                    ModDataSaveFile[24][i],
                    ModDataSaveFile[25][i],
                    ModDataSaveFile[26][i]));
                    LineDrawer3d.material.color = new Color(0.0f, 0f, 1f, 1.0f);
                }

                GameObject.Find(PilonGeneratorPanelName()).SetActive(true);
                // List 30 holds a single value, the InputScaleValue number at save time.
                float heigh = ModDataSaveFile[30][0];
                // The number is formatted with the current culture, then DecimalSeparator() is
                // swapped for AlternateDecimalSeparator() before it is shown.
                GameObject.Find(ScaleInputName()).GetComponent<InputField>().text = heigh.ToString().Replace(DecimalSeparator(), AlternateDecimalSeparator());
            }


        }
        // Runs after the file loop whether or not any file matched.
        SceneObjectManager manager = new SceneObjectManager();
        manager.DrawRedLoopLines();

    }

    public void ShowOptionsMenu()
    {
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);
        OptionsPanel.SetActive(true);
    }

    public void CollapseCoastPanel()
    {
        CoastPanel.SetActive(false);
    }

    public void ReturnFromVoronoyPanel()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        VoronoyPanel.SetActive(false);
    }

    public void ShowPilonPanelView()
    {
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);
        PilonPanel.SetActive(true);
    }

    /// <summary>
    /// Besides restoring the menus, destroys the load list entries, since LoadSavedFilesIntoPanel
    /// only adds to the panel.
    /// </summary>
    public void ReturnFromLoadPanelAlt()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        LoadPanelUI.SetActive(false);
        foreach (Transform child in LoadPanel.transform)
        {
            Destroy(child.gameObject);
        }
    }

    public void HideFonPanel()
    {
        FonPanel.SetActive(false);
    }

    public void ReturnFromArchWallPanel()
    {
        MainGeometryPanel.SetActive(true);
        MainAnaliticPanel.SetActive(true);
        ArchWallPanel.SetActive(false);
    }

    /// <summary>
    /// Writes every active marker sphere and line to a file named from SaveInputField plus
    /// SaveFileExtension(); if that file already exists nothing is written and no message is given.
    /// Objects are matched by name prefix: each Substring length equals the length its token name
    /// must have to match, e.g. Substring(0, 10) can only equal a ten-character PilonTokenName().
    /// The length check before each Substring keeps shorter names from throwing.
    /// </summary>
    public void SaveModelToCurrentFolder()
    {
        // Makes sure the save folder exists so that the FileStream below can create the file.
        if (!Directory.Exists(Application.persistentDataPath + SaveFolderCreatePath()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + SaveFolderCreatePath());
        }
        string zelNameInput = SaveInputField.GetComponent<Text>().text;
        if (!File.Exists(Application.persistentDataPath + SaveFolderPath() + zelNameInput + SaveFileExtension()))
        {
            List<float> SaveX = new List<float>(); List<float> SaveY = new List<float>(); List<float> SaveZ = new List<float>(); List<float> pilonDataToken = new List<float>();
            List<float> pilonMetalPLate = new List<float>(); List<float> pilonThicknessMetalPLate = new List<float>();
            List<float> SaveX4 = new List<float>(); List<float> SaveY4 = new List<float>(); List<float> SaveZ4 = new List<float>();
            List<float> SaveX5 = new List<float>(); List<float> SaveY5 = new List<float>(); List<float> SaveZ5 = new List<float>();
            List<float> SaveX6 = new List<float>(); List<float> SaveY6 = new List<float>(); List<float> SaveZ6 = new List<float>();
            List<float> SaveX9 = new List<float>(); List<float> SaveY9 = new List<float>(); List<float> SaveZ9 = new List<float>();
            List<float> SaveX7 = new List<float>(); List<float> SaveY7 = new List<float>(); List<float> SaveZ7 = new List<float>(); List<float> SaveX7x = new List<float>();
            List<float> SaveX7y = new List<float>(); List<float> SaveX7z = new List<float>(); List<float> SaveX8 = new List<float>(); List<float> SaveY8 = new List<float>();
            List<float> SaveZ8 = new List<float>(); List<float> SaveX8x = new List<float>(); List<float> SaveX8y = new List<float>(); List<float> SaveX8z = new List<float>();
            // One snapshot of active objects serves all seven scans, so entries within each list
            // follow instance-ID order.
            GameObject[] allObjects1 = GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
            foreach (GameObject go in allObjects1)
            {
                if (go.name.Length > 9)
                {
                    if (go.name.Substring(0, 10) == PilonTokenName())
                    {
                        SaveX.Add(go.transform.position.x); SaveY.Add(go.transform.position.y); SaveZ.Add(go.transform.position.z);
                        // Values are appended only for the children found, so a pilon missing a
                        // label shifts later pilons' values in lists 27–29 out of line with their
                        // positions.
                        foreach (Transform child in go.transform)
                        {
                            if (child.name == PilonDataName())
                            {
                                // Parsed with the current culture, matching how LoadStats wrote
                                // the text.
                                pilonDataToken.Add(float.Parse(child.GetComponent<Text>().text));
                            }
                            if (child.name == PilonMetalPlateName())
                            {
                                pilonMetalPLate.Add(float.Parse(child.GetComponent<Text>().text));
                            }
                            if (child.name == PilonPlateThicknessName())
                            {
                                pilonThicknessMetalPLate.Add(float.Parse(child.GetComponent<Text>().text));
                            }
                        }
                    }
                }

            }
            // Wall markers: names whose first nine characters equal WallTokenName().
            foreach (GameObject go in allObjects1)
            {
                if (go.name.Length > 8)
                {
                    if (go.name.Substring(0, 9) == WallTokenName())
                    {
                        SaveX4.Add(go.transform.position.x);
                        SaveY4.Add(go.transform.position.y);
                        SaveZ4.Add(go.transform.position.z);
                    }
                }

            }
            foreach (GameObject go in allObjects1)
            {
                if (go.name.Length > 9)
                {
                    if (go.name.Substring(0, 10) == PlaneTokenName())
                    {
                        SaveX5.Add(go.transform.position.x);
                        SaveY5.Add(go.transform.position.y);
                        SaveZ5.Add(go.transform.position.z);
                    }
                }

            }
            foreach (GameObject go in allObjects1)
            {
                if (go.name.Length > 12)
                {
                    if (go.name.Substring(0, 13) == ArchWallTokenName())
                    {
                        SaveX6.Add(go.transform.position.x);
                        SaveY6.Add(go.transform.position.y);
                        SaveZ6.Add(go.transform.position.z);
                    }
                }
            }

            foreach (GameObject go in allObjects1)
            {
                if (go.name.Length > 17)
                {
                    if (go.name.Substring(0, 18) == ArchWallSecondTokenName())
                    {
                        SaveX9.Add(go.transform.position.x);
                        SaveY9.Add(go.transform.position.y);
                        SaveZ9.Add(go.transform.position.z);
                    }
                }
            }
            // Each line's two positions are read into a two-element array; index 0 goes to lists
            // 15–17 and index 1 to lists 18–20, the order in which LoadStats sets them.
            foreach (GameObject go in allObjects1)
            {
                if (go.name.Length > 11)
                {
                    if (go.name.Substring(0, 12) == AnchorLineName())
                    {
                        LineRenderer lineRenderer = go.GetComponent<LineRenderer>();
                        Vector3[] Positions = new Vector3[2];
                        lineRenderer.GetPositions(Positions);
                        SaveX7x.Add(Positions[0].x);
                        SaveX7y.Add(Positions[0].y);
                        SaveX7z.Add(Positions[0].z);
                        SaveX7.Add(Positions[1].x);
                        SaveY7.Add(Positions[1].y);
                        SaveZ7.Add(Positions[1].z);
                    }
                }
            }
            foreach (GameObject go in allObjects1)
            {
                if (go.name.Length > 7)
                {
                    if (go.name.Substring(0, 8) == SecondLineName())
                    {
                        LineRenderer lineRenderer = go.GetComponent<LineRenderer>();
                        Vector3[] Positions = new Vector3[2];
                        lineRenderer.GetPositions(Positions);
                        SaveX8x.Add(Positions[0].x);
                        SaveX8y.Add(Positions[0].y);
                        SaveX8z.Add(Positions[0].z);
                        SaveX8.Add(Positions[1].x);
                        SaveY8.Add(Positions[1].y);
                        SaveZ8.Add(Positions[1].z);
                    }
                }
            }

            // Parsed with the invariant culture, so the field must use a point as decimal
            // separator or the call throws before any file is created.
            float InputD = float.Parse(InputScaleValue.GetComponent<InputField>().text, CultureInfo.InvariantCulture);
            List<float> save = new List<float>();
            save.Add(InputD);
            FileStream filess = new FileStream(Application.persistentDataPath + SaveFolderPath() + zelNameInput + SaveFileExtension(), FileMode.Create);
            List<List<float>> ZNamesToSave = new List<List<float>>();
            // The order of these Adds fixes the index layout LoadStats reads; changing it makes
            // files written before and after the change unreadable to each other.
            ZNamesToSave.Add(SaveX); ZNamesToSave.Add(SaveY); ZNamesToSave.Add(SaveZ);
            ZNamesToSave.Add(SaveX4); ZNamesToSave.Add(SaveY4); ZNamesToSave.Add(SaveZ4);
            ZNamesToSave.Add(SaveX5); ZNamesToSave.Add(SaveY5); ZNamesToSave.Add(SaveZ5);
            ZNamesToSave.Add(SaveX6); ZNamesToSave.Add(SaveY6); ZNamesToSave.Add(SaveZ6);
            ZNamesToSave.Add(SaveX9); ZNamesToSave.Add(SaveY9); ZNamesToSave.Add(SaveZ9);
            ZNamesToSave.Add(SaveX7x); ZNamesToSave.Add(SaveX7y); ZNamesToSave.Add(SaveX7z);
            ZNamesToSave.Add(SaveX7); ZNamesToSave.Add(SaveY7); ZNamesToSave.Add(SaveZ7);
            ZNamesToSave.Add(SaveX8x); ZNamesToSave.Add(SaveX8y); ZNamesToSave.Add(SaveX8z);
            ZNamesToSave.Add(SaveX8); ZNamesToSave.Add(SaveY8); ZNamesToSave.Add(SaveZ8);
            ZNamesToSave.Add(pilonDataToken); ZNamesToSave.Add(pilonMetalPLate); ZNamesToSave.Add(pilonThicknessMetalPLate); ZNamesToSave.Add(save);

            new BinaryFormatter().Serialize(filess, ZNamesToSave);
            filess.Close();
        }
    }

    public void ShowPrometeyView()
    {
        PrometeyScene.SetActive(true);
    }

    public void ShowPlanePanelFromMain()
    {
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);
        PlanePanel.SetActive(true);
    }

    /// <summary>
    /// Copies the model name LoadStats displayed into the report name field; GameObject.Find
    /// locates it only while that object is active.
    /// </summary>
    public void NameOfModel()
    {
        ReportName.text = GameObject.Find(ModelNameTextName()).gameObject.GetComponent<Text>().text;
    }

    public void ShowSaveDxfPanelFromMain()
    {
        SaveDXFPanelUI.SetActive(true);
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);
    }

    public void ShowEffectivPanel()
    {
        MainGeometryPanel.SetActive(false);
        MainAnaliticPanel.SetActive(false);
        EffectivPanel.SetActive(true);
    }

    /// <summary>
    /// Resolves each type name in the stream and admits only List&lt;List&lt;float&gt;&gt;,
    /// List&lt;float&gt;, List&lt;float&gt;[] and float[]. Any other name, including one
    /// Type.GetType cannot resolve and so returns null for, throws SerializationException, which
    /// stops Deserialize in LoadStats.
    /// </summary>
    private sealed class SavedModelBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == typeof(List<List<float>>) || type == typeof(List<float>) || type == typeof(List<float>[]) || type == typeof(float[]))
            {
                return type;
            }
            throw new SerializationException("Unexpected type in saved model: " + typeName);
        }
    }
}

/*
 * Moves and turns the object this script is on from keyboard and mouse input each frame, and can
 * write a message into a nested text object. When ModeToggle is off, keys move the transform and
 * an input axis zooms it along its forward direction, with Shift picking the fast speeds. Pressing
 * the right mouse button sets the looking flag and locks and hides the cursor, and releasing it
 * clears them; while looking, two input axes turn the transform. The middle mouse button pans at a
 * speed tied to height. The public free-look methods set or clear the same flag and cursor state
 * for outside callers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class InfoPanelAnimator : MonoBehaviour
{
    public Transform endMarker;
    public Toggle ModeToggle;
    public GameObject CentrView,name,InfoPanel;
    public Material MatHiden,MatBase;
  // 用户可配置的参数
    public float movementSpeed = 10f;          // 移动速度
    public float fastMovementSpeed = 100f;     // 快速移动速度
    public float freeLookSensitivity = 3f;     // 视角灵敏度
    public float zoomSensitivity = 10f;        // 缩放灵敏度
    public float fastZoomSensitivity = 50f;    // 快速缩放灵敏度

    // 内部状态变量
    bool looking = false;


   /// <summary>
   /// Update calls this when the right mouse button is released.
   /// </summary>
   public void ExitFreeLook()
    {
        looking = false;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

    }

    /// <summary>
    /// Frees a locked, hidden cursor when the component is disabled, even if the right button was
    /// still held.
    /// </summary>
    void OnDisable()
    {
        ExitFreeLook();

    }

 
 


    void Update()
    {
        bool fastMode = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        // Multiplied by Time.deltaTime below, so this is units per second: 10 at 60 frames per
        // second moves about 0.167 per frame.
        float actrualSpeed = fastMode ? this.fastMovementSpeed : this.movementSpeed;
      

        // Only keyboard movement and zoom check the toggle; free look and middle-button panning
        // run whatever its state.
        if (!ModeToggle.isOn)
        {
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            {
                // Each held key adds its own step, so holding opposite keys together cancels out.
                this.transform.position += -transform.right * actrualSpeed * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            {
                this.transform.position += this.transform.right * actrualSpeed * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            {
                this.transform.position += this.transform.forward * actrualSpeed * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            {
                this.transform.position += -this.transform.forward * actrualSpeed * Time.deltaTime;
            }
            // Q and E follow the transform's own up, which tilts with pitch. R and F use world up,
            // so they change height whatever the orientation.
            if (Input.GetKey(KeyCode.Q))
            {
                this.transform.position += this.transform.up * actrualSpeed * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.E))
            {
                this.transform.position += -this.transform.up * actrualSpeed * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.R) || Input.GetKey(KeyCode.PageUp))
            {
                this.transform.position += Vector3.up * actrualSpeed * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.F) || Input.GetKey(KeyCode.PageDown))
            {
                this.transform.position += -Vector3.up * actrualSpeed * Time.deltaTime;
            }

        }

        if (looking)
        {
            // Yaw is the current y angle plus the sk() axis, pitch the x angle minus the sl()
            // axis, each times freeLookSensitivity; z is set to 0, so any roll is dropped.
            float newRotationX = this.transform.localEulerAngles.y + Input.GetAxis(AppText.LabelStrings.sk()) * freeLookSensitivity;
            float newRotationY = this.transform.localEulerAngles.x - Input.GetAxis(AppText.LabelStrings.sl()) * freeLookSensitivity;
            this.transform.localEulerAngles = new Vector3(newRotationY, newRotationX, 0f);
        }

        // The zoom step is not scaled by Time.deltaTime: an axis value of 0.1 with zoomSensitivity
        // 10 moves 1 unit along forward in that frame.
        float axis = Input.GetAxis(AppText.LabelStrings.tp());
        if (!ModeToggle.isOn && axis != 0.0f)
        {
            var actrualZoomSpeed = fastMode ? fastZoomSensitivity : zoomSensitivity;
            this.transform.position += this.transform.forward * axis * actrualZoomSpeed;
        }

        
        if (Input.GetMouseButton(2))
        {
            // Pan speed grows with height: at y 22, bdbz is 20, so the pan is scaled by 20. Below
            // y 11, bdbz is under 10 and the fixed 10 below is used, so panning never gets slower
            // than that.
            var bdbz = this.transform.position.y / 1.100000f;
        

            if (bdbz >= 10)
            {

                // Translate works in local space by default; the minus signs move the transform
                // against the raw axis input.
                this.transform.Translate(-Input.GetAxisRaw(AppText.LabelStrings.sk()) * Time.deltaTime * bdbz, -Input.GetAxisRaw(AppText.LabelStrings.sl()) * Time.deltaTime * bdbz, 0);
            }
           
            if (bdbz < 10)
            {
                this.transform.Translate(-Input.GetAxisRaw(AppText.LabelStrings.sk()) * Time.deltaTime * 10, -Input.GetAxisRaw(AppText.LabelStrings.sl()) * Time.deltaTime * 10, 0);
            }


        }
   
        // GetKeyDown and GetKeyUp are each true only in the frame the button changes, so free look
        // lasts exactly while the button is held.
        if (Input.GetKeyDown(KeyCode.Mouse1) )
        {
            EnterFreeLookMode();
        }
        else if (Input.GetKeyUp(KeyCode.Mouse1) )
        {
            ExitFreeLook();
        }


    }


    /// <summary>
    /// EnterFreeLookMode, ResumeFreeLook, BeginFreeLook and StartFreeLook set the same state;
    /// Update calls only EnterFreeLookMode.
    /// </summary>
    public void EnterFreeLook()
    {
        looking = true;
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }


    public void EnterFreeLookMode()
    {
        looking = true;
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    public void ResumeFreeLook()
    {
        looking = true;
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    /// <summary>
    /// Searches hit through four levels of children named by foa(), fob(), nt() and foc(). For each
    /// match it activates hit, writes message into that object's TextMeshProUGUI and waits duration
    /// seconds. It must be run with StartCoroutine, and if no path matches it ends without effect.
    /// </summary>
    public IEnumerator ShowMessage(GameObject hit,string message,float duration)
    {

        foreach(Transform childtransform in hit.transform)
        {
            if (childtransform.name == AppText.LabelStrings.foa()) 
            {
                foreach (Transform childtransformT in childtransform.transform)
                {
                    if (childtransformT.name == AppText.LabelStrings.fob()) 
                    {
                        foreach (Transform childtransformText in childtransformT.transform)
                        {
                            if (childtransformText.name == AppText.LabelStrings.nt())
                            {
                                foreach (Transform childtransformCRText in childtransformText.transform)
                                {
                                    if (childtransformCRText.name == AppText.LabelStrings.foc()) 
                                    {
                                        hit.SetActive (true);
                                        childtransformCRText.GetComponent<TextMeshProUGUI>().text = message;
                                        // With several matches, each one's text is set only after
                                        // the previous wait ends, so they fill in one after
                                        // another.
                                        yield return new WaitForSeconds (duration);
                                    }
                                }
                            }
                        }
                    }
                }
            } 
        }


    }

    /// <summary>
    /// StopFreeLook, PauseFreeLook, ReleaseLookControl and ReleaseLookMode have the same effect as
    /// ExitFreeLook.
    /// </summary>
    public void StopFreeLook()
    {
        looking = false;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    public void BeginFreeLook()
    {
        looking = true;
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    public void StartFreeLook()
    {
        looking = true;
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    public void PauseFreeLook()
    {
        looking = false;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    public void ReleaseLookControl()
    {
        looking = false;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    public void ReleaseLookMode()
    {
        looking = false;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }



}

/*
 * Menu group for the scene garage. When activated other than by Back, with no editor present, it
 * creates a copy of the CarGarageUI template for the car in MenuEsc.editCarInSceneGarage. Every
 * frame it aims the child rotation camera at that car's rigidbody position and bounds. The static
 * me is set while the group is enabled and cleared when it is disabled. Pressing Back returns to
 * the game.
 */
using UnityEngine;

public class GarageUI_Esc : MenuSetTopGroup
{
    internal static GarageUI_Esc me;

    public CarGarageUI garateUI;
    public CarGarageUI createdGarageUI;

    private void OnEnable()
    {
        me = this;
        base.OnEnable();
    }

    void OnDisable()
    {
        me = null;
        Debug.Log("OnDisable");
    }

    public void StartEdit()
    {
        Debug.Log("Start edit");
        // The template stays hidden. The copy gets its car assigned before it is activated.
        garateUI.gameObject.SetActive(false);
        createdGarageUI = Instantiate(garateUI);
        createdGarageUI.car = MenuEsc.editCarInSceneGarage;
        createdGarageUI.gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        UpCamRot();
    }

    internal override void ChangeNowActive(bool setNowActive, bool isBackPressed)
    {
        base.ChangeNowActive(setNowActive, isBackPressed);
        // The createdGarageUI check uses Unity's null test, so a destroyed editor lets a new one
        // be created.
        if (setNowActive && !isBackPressed && !createdGarageUI)
        {
            StartEdit();
            UpCamRot();
        }
        else
        {
            // The reference is only dropped here; the existing editor object is not destroyed.
            createdGarageUI = null;
            if (isBackPressed && MenuEsc.me)
                MenuEsc.me.BackToGame();
        }
    }

    private void UpCamRot()
    {
        Menu_RotCamUI vt = GetComponentInChildren<Menu_RotCamUI>(true);
        if (vt && MenuEsc.editCarInSceneGarage)
        {
            Rigidbody body = MenuEsc.editCarInSceneGarage.body;
            vt.target_pos = body.position;
            vt.body_aabb = Cam.getAABBFromCar(body);
        }
    }
}

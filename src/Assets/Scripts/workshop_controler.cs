/*
 * Runs the workshop scene. It switches between four creator views (main, part, chassis and
 * vehicle) by turning their object trees on and off, opening and locking side panels, and moving
 * this camera to each view's cam_point. It also drives the menu, manual, tutorial, settings and
 * key binding panels through one cur_open_panel string and Play messages sent under menu_camera.
 * Alongside that it offers helpers that walk the joint graph between parts, snap two connectors
 * together, merge part meshes, pack meshes and node lists into a compact binary format, and
 * raycast from the mouse for hovering. Start must run first, because it fills pers and input,
 * which most other methods read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Every UI panel is reached by a path under menu_camera and driven with SendMessage. In this class
/// Play(false) opens a panel and Play(true) closes it: SwitchToPanel sends Play(true) to all listed
/// panels, then Play(false) to the chosen one. Opening and closing centre panels is paired with
/// DisableControle and EnableControle messages sent to this same object.
/// </summary>
public class workshop_controler : MonoBehaviour
{
    //layers
    public LayerMask part_layer;
    /// <summary>
    /// The masks filter the 200-unit mouse raycasts in the hover helpers. The connector, rotator,
    /// joint and physical-part masks each back both a transform lookup and a distance lookup.
    /// part_layer serves only the short downward cast in GetHoverPart.
    /// </summary>
    public LayerMask phy_part_layer;
    public LayerMask connector_layer;
    public LayerMask connector_rotator_layer;
    public LayerMask connector_joint_layer;
    public LayerMask component_selector_layer;
    public LayerMask link_selector_layer;
    /// <summary>
    /// SwitchToPanel sends Play(true) to every panel in this array, so any centre panel that must
    /// close when another opens has to be listed here.
    /// </summary>
    public Transform[] panel_transforms;

    //trans
    public Transform main_light_source;
    /// <summary>
    /// Each creator root needs a child named cam_point, whose pose the SwitchTo methods copy onto
    /// this camera. The chassis and vehicle roots also need a child named Grid to act as the mover
    /// arrow's axis, and main_transform must carry a main_controler component.
    /// </summary>
    public Transform main_transform;
    public Transform part_creator_transform;
    public Transform chassis_creator_transform;
    public Transform vehicle_creator_transform;
    /// <summary>
    /// Receives SetTargetControler and SetAxisTransform whenever the main, chassis or vehicle
    /// creator is opened; the part creator leaves it as it was.
    /// </summary>
    public Transform mover_arrow_transform;
    public Transform menu_camera;
    /// <summary>
    /// Template that Flatten and GetPartNodePositions instantiate as a temporary parent; each copy
    /// is destroyed before those methods return.
    /// </summary>
    public Transform empty_container;
    public Transform vehiclename_label;

    /// <summary>
    /// Time.time of the last resolution revert. OnResolutionChange ignores changes arriving within
    /// one second of it.
    /// </summary>
    private float time_since_resolution_change;

    //keybindings
    public Transform keybind_item;
    /// <summary>
    /// keybind_item is the widget template spawned once per listed input button. The two grids are
    /// the parents that sort widgets into player and vehicle lists.
    /// </summary>
    public Transform player_keybind_grid;
    public Transform vehicle_keybind_grid;
    /// <summary>
    /// Toggled by KeyBindingsToggleShowUsed. When set, CreateKeyBindItems leaves out
    /// vehicle-category buttons that no placed component refers to.
    /// </summary>
    private bool show_used_keybinds_only;
    /// <summary>
    /// One entry per spawned widget, pairing it with its eInputButton and its adv (expanded) flag.
    /// The click handlers locate their entry here through FindKeyBindItemIndex.
    /// </summary>
    private List<KeyBindItem> keybind_items = new List<KeyBindItem>();

    /// <summary>
    /// Both are assigned in Start and used by nearly every method, so calls that arrive before
    /// Start has run find them null.
    /// </summary>
    private persistant pers;
    eInput input;

    //restore list
    List<bool> vehicle_active_restore_list = new List<bool>();
    List<Transform> vehicle_active_restore_list_transform = new List<Transform>();

    //vehicle changes
    private bool vehicle_changed = true;
    private bool vehicle_changed_first_time = true;

    // init
    void Start()
    {
        // The persistant object is looked up by tag, and the eInput component is taken from that
        // same object. Physics.gravity and Time.timeScale are global engine settings, so -20 and
        // 1.2 stay in force after this scene is left unless something else resets them.
        pers = GameObject.FindGameObjectWithTag("persistant").transform.GetComponent<persistant>();
        input = pers.GetComponent<eInput>();
        Physics.gravity = new Vector3(0, -20.0F, 0);
        Time.timeScale = 1.2F;
        vehiclename_label.GetComponent<UILabel>().text = pers.current_vehiclename;

        // Must run after pers is assigned, because it reads pers.current_vehiclename and
        // pers.manual_read to set the picture and the manual badge.
        SwitchToMainCreator();

        //setup keybindings
        CreateKeyBindItems();
        // Creation only spawns the widgets and hands them to their grids; the labels, icons and
        // sub-controls inside each widget are filled in by this refresh.
        RefreshKeyBindItems();

        //start tutorial if its fix danny
        if (pers.on_danny_tutorial)
        {
            // OpenSideViewTutorial looks for Tutorials/Fix Danvan.txt in the streaming assets
            // folder and only logs a message when the file is missing.
            OpenSideViewTutorial("Fix Danvan");
        }
    }

    // handles input
    void Update()
    {
        //go back
        if (input.GetButtonDown(0))
        {
            // cur_open_panel decides what the back button does. With nothing open it opens the
            // menu. On one of the five top-level panels it closes that panel and sends Play(true)
            // to both backgrounds. On settings or a key binding panel it steps back to the menu.
            // Any other name, such as ManualImagePanel, is left untouched.
            switch (cur_open_panel)
            {
                case "":
                    SwitchToPanel("MenuPanel");
                    break;
                case "MenuPanel":
                case "ShurePanel":
                case "SavePanel":
                case "LoadPanel":
                case "ManualMainPanel":
                    menu_camera.Find("CenterAnchor/MainBackgroundPanel").SendMessage("Play", true);
                    menu_camera.Find("CenterAnchor/ManualBackgroundPanel").SendMessage("Play", true);
                    ClosePanel(cur_open_panel);
                    break;
                case "SettingsPanel":
                case "PlayerKeyBindingsPanel":
                case "VehicleKeyBindingsPanel":
                    SwitchToPanel("MenuPanel");
                    break;
            }
        }
        else if (cur_open_panel == string.Empty)
        { //in game
            // F11 is read straight from Unity's Input rather than through eInput, so it cannot be
            // rebound on the key binding panels. It only acts while no panel is open.
            if (Input.GetKeyDown(KeyCode.F11))
            { //open manual
                SwitchToPanel("ManualMainPanel");
            }
        }
    }

    /// <summary>
    /// The four SwitchTo methods follow the same order: activate their own object tree, deactivate
    /// the other three, collapse and lock their own side panel while reopening the others, move the
    /// camera to the creator's cam_point, then set up the side view, mover arrow and browser.
    /// Vehicles are hidden through SetActiveRecursivelyVehicle, so the per-object active states
    /// inside the vehicle tree can be restored later.
    /// </summary>
    public void SwitchToMainCreator()
    {
        //turn on the main
        SetActiveRecursively(main_transform.gameObject, true);

        //turn off the part creator
        SetActiveRecursively(part_creator_transform.gameObject, false);

        //turn off the chassis
        SetActiveRecursively(chassis_creator_transform.gameObject, false);

        //turn off vehicles
        SetActiveRecursivelyVehicle(false);

        //lock creators
        menu_camera.Find("LeftTopAnchor/MainPanel").SendMessage("Play", false);
        // Only the main view also locks the settings SetPanel, and it sends Play(false) to
        // SettingsPanel, where the other three creators send Play(true).
        menu_camera.Find("LeftTopAnchor/MainPanel/MainCreatorPanel").SendMessage("Play", false);
        menu_camera.Find("LeftTopAnchor/MainPanel/MainCreatorPanel").SendMessage("SetLocked", true);
        menu_camera.Find("RightTopAnchor/SettingsPanel/SetPanel").SendMessage("Play", false);
        menu_camera.Find("RightTopAnchor/SettingsPanel/SetPanel").SendMessage("SetLocked", true);

        //unlock others
        menu_camera.Find("LeftTopAnchor/ChassisPanel").SendMessage("Play", true);
        menu_camera.Find("LeftTopAnchor/PartPanel").SendMessage("Play", true);
        menu_camera.Find("LeftTopAnchor/VehiclePanel").SendMessage("Play", true);
        menu_camera.Find("RightTopAnchor/SettingsPanel").SendMessage("Play", false);

        //set camera spot
        transform.position = main_transform.Find("cam_point").position;
        transform.rotation = main_transform.Find("cam_point").rotation;
        // The camera pose is also written into free_cam_controler as rotation_y = minus the pitch
        // (eulerAngles.x) and rotation_x = the yaw (eulerAngles.y). For a cam_point with pitch 20
        // and yaw 90, that gives rotation_y -20 and rotation_x 90.
        transform.GetComponent<free_cam_controler>().rotation_y = -main_transform.Find("cam_point").rotation.eulerAngles.x;
        transform.GetComponent<free_cam_controler>().rotation_x = main_transform.Find("cam_point").rotation.eulerAngles.y;

        //close sideview
        menu_camera.Find("BottomLeftAnchor/MainPanel").SendMessage("Play", true);
        menu_camera.Find("BottomLeftAnchor/MainPanel").SendMessage("Play", false);

        //set arrow
        mover_arrow_transform.SendMessage("SetTargetControler", main_transform);
		// In the main view the arrow's target and axis are both main_transform. The chassis and
		// vehicle views use the creator root as target and its Grid child as axis.
		mover_arrow_transform.SendMessage("SetAxisTransform", main_transform);

        //show browser
        menu_camera.Find("LeftTopAnchor/BrowserPanel").SendMessage("Play", true);

        //stop showing the new icon and the navigation panel
        if (pers.manual_read)
        {
            // Once the manual has been opened, the new badge is hidden. Only this main view also
            // closes the bottom navigation panel and locks the top-right one.
            menu_camera.Find("BottomRightAnchor/PersistantPanel/ManualButton/new_icon").gameObject.SetActive(false);
            menu_camera.Find("BottomAnchor/NavigationPanel").SendMessage("Play", false);
            menu_camera.Find("RightTopAnchor/NavigationPanel").SendMessage("SetLocked", true);
        }

        //set picture
        string pix_url = Application.persistentDataPath + "/" + pers.current_vehiclename +  "/Vehicles/" + pers.current_vehiclename + "_img.png";
        if (File.Exists(pix_url))
        {
            // The 256 by 256 size is only a starting size; Texture2D.LoadImage replaces both the
            // size and the pixels with those of the PNG.
            Texture2D new_tex = new Texture2D(256, 256);
            new_tex.LoadImage(File.ReadAllBytes(pix_url));
            menu_camera.Find("LeftTopAnchor/MainPanel/MainCreatorPanel/PictureButton/Picture").GetComponent<UITexture>().mainTexture = new_tex;
            menu_camera.Find("LeftTopAnchor/MainPanel/MainCreatorPanel/PictureButton/Picture").GetComponent<UITexture>().MarkAsChanged();
        }
        else
        { //set the default picture
            // Resources.Load returns null when no asset exists at that path, and the as-cast gives
            // null for a non-texture asset; either way the picture gets a null texture.
            Texture default_tex = Resources.Load("Images/Misc/default_picture_icon") as Texture2D;
            menu_camera.Find("LeftTopAnchor/MainPanel/MainCreatorPanel/PictureButton/Picture").GetComponent<UITexture>().mainTexture = default_tex;
            menu_camera.Find("LeftTopAnchor/MainPanel/MainCreatorPanel/PictureButton/Picture").GetComponent<UITexture>().MarkAsChanged();
        }
    }

    /// <summary>
    /// Differs from the other creators in two ways: it opens the side view panel instead of closing
    /// it, and it does not send anything to the mover arrow, which keeps whatever target the
    /// previous view set.
    /// </summary>
    public void SwitchToPartCreator()
    {
        //turn on the part creator
        SetActiveRecursively(part_creator_transform.gameObject, true);

        //turn off the main
        SetActiveRecursively(main_transform.gameObject, false);

        //turn off the chassis
        SetActiveRecursively(chassis_creator_transform.gameObject, false);

        //turn off vehicles
        SetActiveRecursivelyVehicle(false);

        //lock creators
        menu_camera.Find("LeftTopAnchor/PartPanel").SendMessage("Play", false);
        menu_camera.Find("LeftTopAnchor/PartPanel/PartCreatorPanel").SendMessage("Play", false);
        menu_camera.Find("LeftTopAnchor/PartPanel/PartCreatorPanel").SendMessage("SetLocked", true);

        //unlock others
        menu_camera.Find("LeftTopAnchor/MainPanel").SendMessage("Play", true);
        menu_camera.Find("LeftTopAnchor/ChassisPanel").SendMessage("Play", true);
        menu_camera.Find("LeftTopAnchor/VehiclePanel").SendMessage("Play", true);
        menu_camera.Find("RightTopAnchor/SettingsPanel").SendMessage("Play", true);

        //set camera spot
        transform.position = part_creator_transform.Find("cam_point").position;
        transform.rotation = part_creator_transform.Find("cam_point").rotation;
        transform.GetComponent<free_cam_controler>().rotation_y = -part_creator_transform.Find("cam_point").rotation.eulerAngles.x;
        transform.GetComponent<free_cam_controler>().rotation_x = part_creator_transform.Find("cam_point").rotation.eulerAngles.y;

        //show sideview
        menu_camera.Find("BottomLeftAnchor/MainPanel").SendMessage("Play", true);

        //show browser
        menu_camera.Find("LeftTopAnchor/BrowserPanel").SendMessage("Play", true);

        //stop showing the new icon
        if (pers.manual_read)
        {
            menu_camera.Find("BottomRightAnchor/PersistantPanel/ManualButton/new_icon").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The arrow targets the chassis root but uses its Grid child as axis, so the root must have a
    /// child named Grid as well as cam_point.
    /// </summary>
    public void SwitchToChassisCreator()
    {
        //turn on the chassis
        SetActiveRecursively(chassis_creator_transform.gameObject, true);

        //turn off the main
        SetActiveRecursively(main_transform.gameObject, false);

        //turn off the part creator
        SetActiveRecursively(part_creator_transform.gameObject, false);

        //turn off vehicles
        SetActiveRecursivelyVehicle(false);

        //lock creators
        menu_camera.Find("LeftTopAnchor/ChassisPanel").SendMessage("Play", false);
        menu_camera.Find("LeftTopAnchor/ChassisPanel/ChassisCreatorPanel").SendMessage("Play", false);
        menu_camera.Find("LeftTopAnchor/ChassisPanel/ChassisCreatorPanel").SendMessage("SetLocked", true);

        //unlock others
        menu_camera.Find("LeftTopAnchor/MainPanel").SendMessage("Play", true);
        menu_camera.Find("LeftTopAnchor/PartPanel").SendMessage("Play", true);
        menu_camera.Find("LeftTopAnchor/VehiclePanel").SendMessage("Play", true);
        menu_camera.Find("RightTopAnchor/SettingsPanel").SendMessage("Play", true);

        //set camera spot
        transform.position = chassis_creator_transform.Find("cam_point").position;
        transform.rotation = chassis_creator_transform.Find("cam_point").rotation;
        transform.GetComponent<free_cam_controler>().rotation_y = -chassis_creator_transform.Find("cam_point").rotation.eulerAngles.x;
        transform.GetComponent<free_cam_controler>().rotation_x = chassis_creator_transform.Find("cam_point").rotation.eulerAngles.y;

        //close sideview
        menu_camera.Find("BottomLeftAnchor/MainPanel").SendMessage("Play", false);

        //set arrow
        mover_arrow_transform.SendMessage("SetTargetControler", chassis_creator_transform);
		mover_arrow_transform.SendMessage("SetAxisTransform", chassis_creator_transform.Find("Grid"));

        //show browser
        menu_camera.Find("LeftTopAnchor/BrowserPanel").SendMessage("Play", true);

        //stop showing the new icon
        if (pers.manual_read)
        {
            menu_camera.Find("BottomRightAnchor/PersistantPanel/ManualButton/new_icon").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Turning vehicles on restores the active flags recorded when they were hidden, rather than
    /// switching everything on. If they were never hidden, nothing is restored.
    /// </summary>
    public void SwitchToVehicleCreator()
    {
        //turn on vehicles
        SetActiveRecursivelyVehicle(true);

        //turn off the main
        SetActiveRecursively(main_transform.gameObject, false);

        //turn off the part creator
        SetActiveRecursively(part_creator_transform.gameObject, false);

        //turn off the chassis
        SetActiveRecursively(chassis_creator_transform.gameObject, false);

        //lock creators
        menu_camera.Find("LeftTopAnchor/VehiclePanel").SendMessage("Play", false);
        menu_camera.Find("LeftTopAnchor/VehiclePanel/VehicleCreatorPanel").SendMessage("Play", false);
        menu_camera.Find("LeftTopAnchor/VehiclePanel/VehicleCreatorPanel").SendMessage("SetLocked", true);

        //unlock others
        menu_camera.Find("LeftTopAnchor/MainPanel").SendMessage("Play", true);
        menu_camera.Find("LeftTopAnchor/ChassisPanel").SendMessage("Play", true);
        menu_camera.Find("LeftTopAnchor/PartPanel").SendMessage("Play", true);
        menu_camera.Find("RightTopAnchor/SettingsPanel").SendMessage("Play", true);

        //set camera spot
        transform.position = vehicle_creator_transform.Find("cam_point").position;
        transform.rotation = vehicle_creator_transform.Find("cam_point").rotation;
        transform.GetComponent<free_cam_controler>().rotation_y = -vehicle_creator_transform.Find("cam_point").rotation.eulerAngles.x;
        transform.GetComponent<free_cam_controler>().rotation_x = vehicle_creator_transform.Find("cam_point").rotation.eulerAngles.y;

        //close sideview
        menu_camera.Find("BottomLeftAnchor/MainPanel").SendMessage("Play", false);

        //set arrow
        mover_arrow_transform.SendMessage("SetTargetControler", vehicle_creator_transform);
		mover_arrow_transform.SendMessage("SetAxisTransform", vehicle_creator_transform.Find("Grid"));

        //show browser
        menu_camera.Find("LeftTopAnchor/BrowserPanel").SendMessage("Play", true);

        //stop showing the new icon
        if (pers.manual_read)
        {
            menu_camera.Find("BottomRightAnchor/PersistantPanel/ManualButton/new_icon").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// info.text must contain at least one '*'. For "Wheel*Rolls on the ground" the title becomes
    /// "Wheel" and the info "Rolls on the ground"; anything after a second '*' is not shown.
    /// </summary>
    public void OpenCpartManual(TextAsset info)
    {
        // Opened directly with Play messages instead of SwitchToPanel, so cur_open_panel and
        // player control stay as they were while the component page is shown.
        menu_camera.Find("CenterAnchor/ManualBackgroundPanel").SendMessage("Play", false);
        menu_camera.Find("CenterAnchor/ManualCpartPanel").SendMessage("Play", false);

        string[] partinfo = info.text.Split('*');
        menu_camera.Find("CenterAnchor/ManualCpartPanel/Title").GetComponent<UILabel>().text = partinfo[0];
        menu_camera.Find("CenterAnchor/ManualCpartPanel/Info").GetComponent<UILabel>().text = partinfo[1];
    }

    public void CloseCpartManual()
    {
        menu_camera.Find("CenterAnchor/ManualCpartPanel").SendMessage("Play", true);
        menu_camera.Find("CenterAnchor/ManualBackgroundPanel").SendMessage("Play", true);
    }

    /// <summary>
    /// pers.manual_read is set after the panel opens. The next SwitchToMainCreator then also closes
    /// and locks the navigation panels.
    /// </summary>
    public void OpenManual()
    {
        SwitchToPanel("ManualMainPanel");

        //read the manual
        pers.manual_read = true;

        //stop showing the new icon
        menu_camera.Find("BottomRightAnchor/PersistantPanel/ManualButton/new_icon").gameObject.SetActive(false);
    }

    public void CloseManual()
    {
        // ClosePanel clears cur_open_panel and re-enables control; the manual background is closed
        // separately because ClosePanel only handles the named panel.
        ClosePanel("ManualMainPanel");
        menu_camera.Find("CenterAnchor/ManualBackgroundPanel").SendMessage("Play", true);
    }

    /// <summary>
    /// Loads a tutorial text from streamingAssetsPath/Tutorials/&lt;filename&gt;.txt into the side
    /// view tutorial panel, with the file name as its title. A missing file only logs, and
    /// pers.sideview_tutorial stays unchanged.
    /// </summary>
    public void OpenSideViewTutorial(string filename)
    {
        if (File.Exists(Application.streamingAssetsPath + "/Tutorials/" + filename + ".txt"))
        {
            // The saved page is reset only when a different tutorial is opened, so reopening the
            // current one resumes where it was left. CloseSideViewTutorial clears the name, so
            // after a close even the same tutorial starts again at page 0.
            if (pers.sideview_tutorial != filename)
                pers.sideview_tutorial_page = 0;
            pers.sideview_tutorial = filename;

            menu_camera.Find("BottomRightAnchor/TutorialPanel").SendMessage("Play", false);

            // The whole file is read into one string, and all page splitting is left to
            // tutorial_controler.InitTutorial.
            StreamReader reader = new StreamReader(Application.streamingAssetsPath + "/Tutorials/" + filename + ".txt");
            string text = reader.ReadToEnd();
            reader.Close();

            menu_camera.Find("BottomRightAnchor/TutorialPanel/Title").GetComponent<UILabel>().text = filename;
            // page is assigned before InitTutorial receives the text, so the controller already
            // knows which page to show when it initialises.
            menu_camera.Find("BottomRightAnchor/TutorialPanel").GetComponent<tutorial_controler>().page = pers.sideview_tutorial_page;
            menu_camera.Find("BottomRightAnchor/TutorialPanel").GetComponent<tutorial_controler>().InitTutorial(text);
        }
        else
        {
            Debug.Log("tutorial does not exist");
        }
    }

    /// <summary>
    /// Emptying pers.sideview_tutorial makes the next OpenSideViewTutorial call see a different
    /// name and start at page 0.
    /// </summary>
    public void CloseSideViewTutorial()
    {
        pers.sideview_tutorial = string.Empty;
        menu_camera.Find("BottomRightAnchor/TutorialPanel").SendMessage("Play", true);
    }

    /// <summary>
    /// f is a clicked button whose sibling named Image holds a UITexture. That texture is copied
    /// into the large image panel and shown through SwitchToPanel. Setting the flag to true makes
    /// CloseImageManual return straight to the game rather than to the manual.
    /// </summary>
    public void ShowImageManual(GameObject f)
    {
        if (f.transform.parent.Find("Image"))
        {
            Texture tex = f.transform.parent.Find("Image").GetComponent<UITexture>().mainTexture;
            menu_camera.Find("CenterAnchor/ManualImagePanel/Image").GetComponent<UITexture>().mainTexture = tex;

            //set the image scale if its a new texture
            if (tex)
                menu_camera.Find("CenterAnchor/ManualImagePanel/Image").localScale = new Vector3(tex.width, tex.height,0);

            SwitchToPanel("ManualImagePanel");
            tutorial_image_from_sideviewpanel = true;
        }
    }
	
	/// <summary>
	/// Same as ShowImageManual except that it clears the flag, so closing the image goes back to
	/// ManualMainPanel.
	/// </summary>
	public void ShowImageManualT(GameObject f)
    {
        if (f.transform.parent.Find("Image"))
        {
            Texture tex = f.transform.parent.Find("Image").GetComponent<UITexture>().mainTexture;
            menu_camera.Find("CenterAnchor/ManualImagePanel/Image").GetComponent<UITexture>().mainTexture = tex;

            //set the image scale if its a new texture
            if (tex)
                menu_camera.Find("CenterAnchor/ManualImagePanel/Image").localScale = new Vector3(tex.width, tex.height,0);

            SwitchToPanel("ManualImagePanel");
			tutorial_image_from_sideviewpanel = false;
        }
    }

    /// <summary>
    /// The flag set by the two Show methods chooses the way out. True closes the image panel and
    /// the manual background, ending in the game. False reopens ManualMainPanel through
    /// SwitchToPanel.
    /// </summary>
    public void CloseImageManual()
    {
        if (tutorial_image_from_sideviewpanel)
        {
            ClosePanel("ManualImagePanel");
            menu_camera.Find("CenterAnchor/ManualBackgroundPanel").SendMessage("Play", true);
        }
        else
        {
            SwitchToPanel("ManualMainPanel");
        }
    }

    public void OpenPlayerKeyBindingsPanel()
    {
        // The key binding panels are sub-panels of the menu: BackKeyBindings and the back button
        // both return to MenuPanel rather than to the game.
        SwitchToPanel("PlayerKeyBindingsPanel");
    }

    public void OpenVehicleKeyBindingsPanel()
    {
        SwitchToPanel("VehicleKeyBindingsPanel");
    }

    public void BackKeyBindings()
    {
        SwitchToPanel("MenuPanel");
    }

    public void OpenMenu()
    {
        SwitchToPanel("MenuPanel");
        // Besides the menu, the browser panel is also sent Play(true).
        menu_camera.Find("LeftTopAnchor/BrowserPanel").SendMessage("Play", true);
    }

    public void CloseMenu()
    {
        // Closes whatever panel cur_open_panel names, which is not always MenuPanel. With nothing
        // open, this looks up CenterAnchor/ with an empty name.
        ClosePanel(cur_open_panel);
        menu_camera.Find("CenterAnchor/MainBackgroundPanel").SendMessage("Play", true);
    }

    /// <summary>
    /// Coroutine that leaves the workshop. It raises the overshield, chooses a destination, waits
    /// for pending network vehicle spawns, completes the tutorial if it is running, then loads the
    /// destination level. The overshield is never lowered here, because the level load replaces the
    /// scene.
    /// </summary>
    public IEnumerator YesShureGotoWorld()
    {
        menu_camera.Find("CenterAnchor/world_OVERSHIELD").gameObject.SetActive(true);

        // After a fast travel, the stored fast-travel position and level are used. Otherwise the
        // player arrives at (5.3, 1.6, -21.3) in workshop_travel_level.
        if (pers.fast_traveled)
        {
            pers.travel_location = pers.fast_travel_pos;

            //do an additional wait to be shure there is no uncompleted networking operation
            yield return new WaitForSeconds(0.2f);
            // The loop only runs while this instance is a network client or server, checking once
            // per frame until pers reports no vehicle spawning. Offline, only the 0.2 second wait
            // applies.
            while ((Network.isClient || Network.isServer) && pers.IsVehicleSpawning())
                yield return new WaitForEndOfFrame();

            //check if we are on the tutorial, if so finish it and add danvan
            if(pers.on_danny_tutorial)
            {
                // Finishing the tutorial is recorded before the level loads, so the next scene
                // already sees on_danny_tutorial false and finished_danny_tutorial true.
                pers.on_danny_tutorial = false;
                pers.finished_danny_tutorial = true;
                
                //add danvan

                bool found = false;
                string root_url = Application.persistentDataPath + "/";
                if (File.Exists(root_url + "vehicles.txt"))
                {
                    StreamReader sr = new StreamReader(root_url + "vehicles.txt");
                    string data = sr.ReadToEnd();
                    // Contains tests the whole file as one string, so any occurrence of Danvan,
                    // even inside a longer line, counts as found. A missing file counts as not
                    // found.
                    if (data.Contains("Danvan"))
                    {
                        found = true;
                    }
                    sr.Close();
                }

                if (!found)
                {
                    // The second argument true opens vehicles.txt for appending and creates it
                    // when it does not exist, so earlier entries are kept.
                    StreamWriter sr = new StreamWriter(root_url + "vehicles.txt", true);
                    sr.WriteLine("Danvan");
                    sr.Close();

                    Debug.Log("added danvan to inventory");
                }
            }

            Application.LoadLevel(pers.fast_travel_level);
        }
        else
        {
            // Same sequence as the fast-travel branch, but with a fixed arrival point, the
            // workshop travel level, and no log line after adding Danvan.
            pers.travel_location = new Vector3(5.3F, 1.6F, -21.3F);

            //do an additional wait to be shure there is no uncompleted networking operation
            yield return new WaitForSeconds(0.2f);
            while ((Network.isClient || Network.isServer) && pers.IsVehicleSpawning())
                yield return new WaitForEndOfFrame();

            //check if we are on the tutorial, if so finish it and add danvan
            if (pers.on_danny_tutorial)
            {
                pers.on_danny_tutorial = false;
                pers.finished_danny_tutorial = true;

                // add danvan

                bool found = false;
                string root_url = Application.persistentDataPath + "/";
                if (File.Exists(root_url + "vehicles.txt"))
                {
                    StreamReader sr = new StreamReader(root_url + "vehicles.txt");
                    string data = sr.ReadToEnd();
                    if (data.Contains("Danvan"))
                    {
                        found = true;
                    }
                    sr.Close();
                }

                if (!found)
                {
                    StreamWriter sr = new StreamWriter(root_url + "vehicles.txt", true);
                    sr.WriteLine("Danvan");
                    sr.Close();
                }

            }

            Application.LoadLevel(pers.workshop_travel_level);
        }
    }

    public void GotoWorld()
    {
        // When main_controler reports forgot_to_bake, the confirmation panel is shown and its OK
        // button is pointed at YesShureGotoWorld on this transform. Otherwise the coroutine starts
        // at once.
        if (main_transform.GetComponent<main_controler>().forgot_to_bake)
        {
            AskIfShure("You didn't bake are you sure you want to leave?");
            // SetShureTarget is called after AskIfShure, so the OK button is retargeted before the
            // player can press it.
            SetShureTarget("YesShureGotoWorld", transform);

        }
        else
        {
            StartCoroutine(YesShureGotoWorld());
        }
    }

    public void CancelSave()
    {
        // Closes only the save panel and hands control back; cur_open_panel is left unchanged,
        // unlike ClosePanel.
        menu_camera.Find("CenterAnchor/SavePanel").SendMessage("Play", true);
        transform.SendMessage("EnableControle");
    }

    public void CancelLoad()
    {
        // Same as CancelSave for the load panel; cur_open_panel is not cleared here either.
        menu_camera.Find("CenterAnchor/LoadPanel").SendMessage("Play", true);
        transform.SendMessage("EnableControle");
    }

    //error messages
    public void ShowError(string str)
    {
        // The error text replaces any previous one, and control stays disabled until OkError
        // closes the panel.
        menu_camera.Find("CenterAnchor/ErrorPanel").SendMessage("Play", false);
        menu_camera.Find("CenterAnchor/ErrorPanel/ErrorLabel").GetComponent<UILabel>().text = str;
        transform.SendMessage("DisableControle");
    }

    public void OkError()
    {
        menu_camera.Find("CenterAnchor/ErrorPanel").SendMessage("Play", true);
        transform.SendMessage("EnableControle");
    }

    //shure
    public void AskIfShure(string str)
    {
        // Control stays disabled until CancelShure or OkShure. What OK actually triggers is set
        // separately by SetShureTarget.
        menu_camera.Find("CenterAnchor/ShurePanel").SendMessage("Play", false);
        menu_camera.Find("CenterAnchor/ShurePanel/ShureLabel").GetComponent<UILabel>().text = str;
        transform.SendMessage("DisableControle");
    }

    public void CancelShure()
    {
        menu_camera.Find("CenterAnchor/ShurePanel").SendMessage("Play", true);
        transform.SendMessage("EnableControle");
    }

    public void OkShure()
    {
        // Closes the panel and returns control exactly as CancelShure does; the confirmed action
        // comes from the OK button's retargeted message, not from this method.
        menu_camera.Find("CenterAnchor/ShurePanel").SendMessage("Play", true);
        transform.SendMessage("EnableControle");
    }

    public void SetShureTarget(string funcn, Transform targ)
    {
        // The retarget stays on the OK button until the next call, so a later confirmation that
        // does not call this first reuses the previous target and function name.
        menu_camera.Find("CenterAnchor/ShurePanel/OkButton").GetComponent<UIButtonMessage>().target = targ.gameObject;
        menu_camera.Find("CenterAnchor/ShurePanel/OkButton").GetComponent<UIButtonMessage>().functionName = funcn;
    }

    //vehicle changes
    public void SetVehicleIsChanged(bool bl)
    {
        // The first call of any kind also ends the first-time state that
        // GetVehicleIsChangedNotFirst checks.
        vehicle_changed = bl;
        vehicle_changed_first_time = false;
    }

    public bool GetVehicleIsChanged()
    {
        return vehicle_changed;
    }

    /// <summary>
    /// Returns false until SetVehicleIsChanged has been called once, and from then on the same
    /// value as GetVehicleIsChanged. At scene start vehicle_changed is true, yet this returns
    /// false.
    /// </summary>
    public bool GetVehicleIsChangedNotFirst()
    {
        if (vehicle_changed_first_time)
            return false;
        return vehicle_changed;
    }

    public void OnResolutionChange()
    {
        // Changes are ignored during the first 3 seconds after the level loads and within 1 second
        // of the last revert. A change at 5.0 s after a revert at 4.5 s is therefore dropped.
        if (Time.timeSinceLevelLoad > 3.0f && Time.time > time_since_resolution_change + 1)
        {
            // The new resolution is applied at once. The countdown panel replaces the settings
            // panel, and without Keep or Cancel the countdown reverts it.
            pers.ApplyResolution();  
			
			menu_camera.Find("CenterAnchor/ResolutionCountdownPanel").SendMessage("Play", false);
            menu_camera.Find("CenterAnchor/SettingsPanel").SendMessage("Play", true);

            // Started by name, because only a coroutine started with a string can be stopped by
            // the StopCoroutine(string) calls in KeepResolution and CancelResolution.
            StartCoroutine("ResolutionCountdown");
        }
    }

    public void KeepResolution()
    {
        // The countdown is stopped before the settings are saved, so it cannot revert a resolution
        // the player chose to keep.
        StopCoroutine("ResolutionCountdown");

        pers.SaveSettings();

        menu_camera.Find("CenterAnchor/ResolutionCountdownPanel").SendMessage("Play", true);
        SwitchToPanel("SettingsPanel");
    }

    public void CancelResolution()
    {
        StopCoroutine("ResolutionCountdown");

        // Reverting does not call SaveSettings, so the stored settings keep the older resolution.
        pers.ApplyResolutionRevert();

        menu_camera.Find("CenterAnchor/ResolutionCountdownPanel").SendMessage("Play", true);
        // Stamped before the popup selection is reset, so a change event arriving within a second
        // of the revert is ignored by OnResolutionChange.
        time_since_resolution_change = Time.time;

        menu_camera.Find("CenterAnchor/SettingsPanel/Resolution/Resolution").GetComponent<UIPopupList>().selection = pers.previouce_resolution;
        SwitchToPanel("SettingsPanel");
    }

    /// <summary>
    /// Shows 9 down to 1, one second each, for about nine seconds. It then reverts the same way
    /// CancelResolution does, except that the settings panel is reopened first.
    /// </summary>
    IEnumerator ResolutionCountdown()
    {
        menu_camera.Find("CenterAnchor/ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "9";
        yield return new WaitForSeconds(1);
        menu_camera.Find("CenterAnchor/ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "8";
        yield return new WaitForSeconds(1);
        menu_camera.Find("CenterAnchor/ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "7";
        yield return new WaitForSeconds(1);
        menu_camera.Find("CenterAnchor/ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "6";
        yield return new WaitForSeconds(1);
        menu_camera.Find("CenterAnchor/ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "5";
        yield return new WaitForSeconds(1);
        menu_camera.Find("CenterAnchor/ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "4";
        yield return new WaitForSeconds(1);
        menu_camera.Find("CenterAnchor/ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "3";
        yield return new WaitForSeconds(1);
        menu_camera.Find("CenterAnchor/ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "2";
        yield return new WaitForSeconds(1);
        menu_camera.Find("CenterAnchor/ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "1";
        yield return new WaitForSeconds(1);

        SwitchToPanel("SettingsPanel");

        //revert only the screenresolution because we didnt save it
        menu_camera.Find("CenterAnchor/ResolutionCountdownPanel").SendMessage("Play", true);
        // Same revert steps as CancelResolution: stamp the time, reset the popup to
        // pers.previouce_resolution, and apply the revert without saving.
        time_since_resolution_change = Time.time;

        menu_camera.Find("CenterAnchor/SettingsPanel/Resolution/Resolution").GetComponent<UIPopupList>().selection = pers.previouce_resolution;
        pers.ApplyResolutionRevert();
    }

    public void ApplySettings()
    {
        // The order matters: the menu controls are read into pers, written to storage, and only
        // then applied.
        pers.GetMenuSettings();
        pers.SaveSettings();
        pers.ApplySettings(); 
        SwitchToPanel("MenuPanel");
    }

    public void OpenSettings()
    {
        SwitchToPanel("SettingsPanel");
    }

    public void BackSettings()
    {
        SwitchToPanel("MenuPanel");
    }

    /// <summary>
    /// Exactly 20 button names, matched case-sensitively, count as player controls. Every other
    /// eInput button goes to the vehicle grid.
    /// </summary>
    bool CheckKeyBindForPlayerCategory(string nam)
    {
        switch (nam)
        {
            case "Back":
            case "LeftClick":
            case "RightClick":
            case "MiddleClick":
            case "Control":
            case "Shift":
            case "LookHorizontal":
            case "LookVertical":
            case "Move":
            case "Strafe":
            case "Zoom":
            case "Action":
            case "Inventory":
            case "Run":
            case "Jump":
            case "SwitchCamera":
            case "SwitchWeaponLeft":
            case "SwitchWeaponRight":
            case "Fire":
            case "Map":
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Spawns one widget per eInput button into the player or vehicle grid, records it in
    /// keybind_items, then hands each grid the widgets whose parent it is. It appends without
    /// clearing, so calling it again needs ReCreateKeyBindItems to empty the list first.
    /// </summary>
    public void CreateKeyBindItems()
    {
        foreach (eInputButton button in input.buttons)
        {
            bool show_button = true;

            if (show_used_keybinds_only)
            {
                show_button = false;
                // Walks each container in main_controler.main_container and its direct children.
                // On each workshop_component it checks every index i: when values[i] starts with
                // the word input or inputaxal, vals[i] names the button used. values must be at
                // least as long as vals, since the loop runs over vals.Length.
                foreach (Transform cont in main_transform.GetComponent<main_controler>().main_container)
                {
                    foreach (Transform cpart in cont)
                    {
                        workshop_component comp = cpart.GetComponent<workshop_component>();
                        if (comp != null)
                        {
                            for (int i = 0; i < comp.vals.Length; i++)
                            {
                                // Example: values[i] = "input horn" and vals[i] = "Horn" mark the
                                // button named Horn as used, so it stays listed.
                                string[] v = comp.values[i].Split(' ');
                                if (v[0] == "inputaxal" || v[0] == "input")
                                {
                                    if (comp.vals[i] == button.name)
                                        show_button = true;
                                }
                            }
                        }
                    }
                }
            }

            Transform grid = vehicle_keybind_grid;
            if (CheckKeyBindForPlayerCategory(button.name))
                grid = player_keybind_grid;

            // Player-category buttons are always listed; the used-only filter applies to the
            // vehicle grid alone.
            if (show_button || grid == player_keybind_grid)
            {
                // SpawnWidget parents the widget to its grid, which is what the per-grid
                // collection below relies on.
                Transform new_widget = SpawnWidget(keybind_item, grid);
                KeyBindItem keybind_item_new = new KeyBindItem();
                keybind_item_new.button = button;
                keybind_item_new.keybind_item = new_widget;
                keybind_items.Add(keybind_item_new);
            }
        }

        //collect per grid
        //player
        List<Transform> plr = new List<Transform>();
        // Grid membership is read back from each widget's parent instead of being recorded when it
        // is spawned.
        foreach (KeyBindItem key in keybind_items)
        {
            if (key.keybind_item.parent == player_keybind_grid)
            {
                plr.Add(key.keybind_item);
            }
        }
        //vehicle
        List<Transform> veh = new List<Transform>();
        foreach (KeyBindItem key in keybind_items)
        {
            if (key.keybind_item.parent == vehicle_keybind_grid)
            {
                veh.Add(key.keybind_item);
            }
        }

        //add to grid
        player_keybind_grid.GetComponent<grid_page_maker>().Refresh(plr.ToArray());
        vehicle_keybind_grid.GetComponent<grid_page_maker>().Refresh(veh.ToArray());
    }

    /// <summary>
    /// Rebuilds all widgets after the list filter changes or the bindings are reset. Destroy only
    /// takes effect at the end of the frame, so the old widgets still exist while the new ones
    /// spawn. They are no longer in keybind_items, though, so they are never handed to the grids.
    /// </summary>
    public void ReCreateKeyBindItems()
    {
        //destroy
        foreach (KeyBindItem key in keybind_items)
        {
            // The null check skips widgets that have already been destroyed.
            if (key.keybind_item != null)
            {
                Destroy(key.keybind_item.gameObject);
            }
        }
        keybind_items.Clear();

        //repopulate
        CreateKeyBindItems();
        RefreshKeyBindItems();
    }

    /// <summary>
    /// Fills each widget from its button's state. Widgets inactive in the hierarchy are skipped and
    /// keep their old content until a refresh runs while they are active.
    /// </summary>
    public void RefreshKeyBindItems()
    {
        foreach (KeyBindItem key in keybind_items)
        {
            Transform widget = key.keybind_item;
            eInputButton button = key.button;
            if (widget.gameObject.activeInHierarchy)
            {
                //description title
                string en_str = button.name;
                widget.Find("NameLabel").GetComponent<UILabel>().text = en_str;

                //check type of input
                if (!button.is_axis)
                {
                    widget.Find("type").GetComponent<UISlicedSprite>().spriteName = "digital_icon";

                    SetActiveRecursively(widget.Find("KeyboardAxis").gameObject, false);
                    SetActiveRecursively(widget.Find("JoystickAxis").gameObject, false);

                    SetActiveRecursively(widget.Find("KeyboardAxisLeftKey").gameObject, false);
                    SetActiveRecursively(widget.Find("KeyboardAxisRightKey").gameObject, false);
                    SetActiveRecursively(widget.Find("JoystickAxisLeftKey").gameObject, false);
                    SetActiveRecursively(widget.Find("JoystickAxisRightKey").gameObject, false);

                    SetActiveRecursively(widget.Find("KeyboardType").gameObject, false);
                    SetActiveRecursively(widget.Find("JoystickType").gameObject, false);
                    SetActiveRecursively(widget.Find("KeyboardInvert").gameObject, false);
                    SetActiveRecursively(widget.Find("JoystickInvert").gameObject, false);

                    SetActiveRecursively(widget.Find("KeyboardKey").gameObject, true);
                    SetActiveRecursively(widget.Find("JoystickKey").gameObject, key.adv);

                    widget.Find("KeyboardKey/Label").GetComponent<UILabel>().text = button.keyboard_key;
                    widget.Find("JoystickKey/Label").GetComponent<UILabel>().text = button.joystick_key;

                    if (!key.adv)
                    {
                        SetActiveRecursively(widget.Find("AdvancedContainer").gameObject, false);
                    }
                    else
                    {
                        // Hints C to F are hidden for digital buttons; only hints outside that set
                        // can remain visible in the expanded container.
                        SetActiveRecursively(widget.Find("AdvancedContainer").gameObject, true);

                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvInfoLabelC").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvInfoLabelD").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvInfoLabelE").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvInfoLabelF").gameObject, false);

                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvPointerC").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvPointerD").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvPointerE").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvPointerF").gameObject, false);
                    }
                } //its an axis
                else
                {
                    // Axis branch. The key-style fields are hidden, and the advanced container
                    // follows the adv flag like the digital case.
                    widget.Find("type").GetComponent<UISlicedSprite>().spriteName = "analog_icon";

                    SetActiveRecursively(widget.Find("KeyboardKey").gameObject, false);
                    SetActiveRecursively(widget.Find("JoystickKey").gameObject, false);

                    if (!key.adv)
                    {
                        SetActiveRecursively(widget.Find("AdvancedContainer").gameObject, false);
                    }
                    else
                    {
                        SetActiveRecursively(widget.Find("AdvancedContainer").gameObject, true);
                    }

                    //set the types of inputs the axis can be
                    if (key.adv)
                    {
                        // Expanded axes show four toggles. Each toggle's sprite shows its current
                        // state: axis_keys or axis_axis for the input type, and invert_invert or
                        // invert for the inversion.
                        SetActiveRecursively(widget.Find("KeyboardType").gameObject, true);

                        if (button.keyboard_axis_via_keys)
                            widget.Find("KeyboardType/type").GetComponent<UISlicedSprite>().spriteName = "axis_keys";
                        else
                            widget.Find("KeyboardType/type").GetComponent<UISlicedSprite>().spriteName = "axis_axis";

                        SetActiveRecursively(widget.Find("JoystickType").gameObject, true);

                        if (button.joystick_axis_via_keys)
                            widget.Find("JoystickType/type").GetComponent<UISlicedSprite>().spriteName = "axis_keys";
                        else
                            widget.Find("JoystickType/type").GetComponent<UISlicedSprite>().spriteName = "axis_axis";

                        SetActiveRecursively(widget.Find("KeyboardInvert").gameObject, true);

                        if (button.keyboard_axis_invert)
                            widget.Find("KeyboardInvert/type").GetComponent<UISlicedSprite>().spriteName = "invert_invert";
                        else
                            widget.Find("KeyboardInvert/type").GetComponent<UISlicedSprite>().spriteName = "invert";

                        SetActiveRecursively(widget.Find("JoystickInvert").gameObject, true);

                        if (button.joystick_axis_invert)
                            widget.Find("JoystickInvert/type").GetComponent<UISlicedSprite>().spriteName = "invert_invert";
                        else
                            widget.Find("JoystickInvert/type").GetComponent<UISlicedSprite>().spriteName = "invert";
                    }
                    else
                    {
                        // Collapsed axes hide the type and invert toggles and every joystick
                        // field, leaving only the keyboard fields below.
                        SetActiveRecursively(widget.Find("KeyboardType").gameObject, false);
                        SetActiveRecursively(widget.Find("JoystickType").gameObject, false);
                        SetActiveRecursively(widget.Find("KeyboardInvert").gameObject, false);
                        SetActiveRecursively(widget.Find("JoystickInvert").gameObject, false);

                        SetActiveRecursively(widget.Find("JoystickAxisLeftKey").gameObject, false);
                        SetActiveRecursively(widget.Find("JoystickAxisRightKey").gameObject, false);
                        SetActiveRecursively(widget.Find("JoystickAxis").gameObject, false);
                    }

                    //keyboard item

                    if (button.keyboard_axis_via_keys)
                    {
                        SetActiveRecursively(widget.Find("KeyboardAxisLeftKey").gameObject, true);
                        SetActiveRecursively(widget.Find("KeyboardAxisRightKey").gameObject, true);
                        SetActiveRecursively(widget.Find("KeyboardAxis").gameObject, false);
                        widget.Find("KeyboardAxisLeftKey/Label").GetComponent<UILabel>().text = button.keyboard_axis_left_key;
                        widget.Find("KeyboardAxisRightKey/Label").GetComponent<UILabel>().text = button.keyboard_axis_right_key;
                    }
                    else
                    {
                        SetActiveRecursively(widget.Find("KeyboardAxisLeftKey").gameObject, false);
                        SetActiveRecursively(widget.Find("KeyboardAxisRightKey").gameObject, false);
                        SetActiveRecursively(widget.Find("KeyboardAxis").gameObject, true);
                        widget.Find("KeyboardAxis/Label").GetComponent<UILabel>().text = button.keyboard_axis;
                    }

                    //joystick item

                    if (key.adv)
                    {
                        if (button.joystick_axis_via_keys)
                        {
                            SetActiveRecursively(widget.Find("JoystickAxisLeftKey").gameObject, true);
                            SetActiveRecursively(widget.Find("JoystickAxisRightKey").gameObject, true);
                            SetActiveRecursively(widget.Find("JoystickAxis").gameObject, false);
                            widget.Find("JoystickAxisLeftKey/Label").GetComponent<UILabel>().text = button.joystick_axis_left_key;
                            widget.Find("JoystickAxisRightKey/Label").GetComponent<UILabel>().text = button.joystick_axis_right_key;
                        }
                        else
                        {
                            SetActiveRecursively(widget.Find("JoystickAxisLeftKey").gameObject, false);
                            SetActiveRecursively(widget.Find("JoystickAxisRightKey").gameObject, false);
                            SetActiveRecursively(widget.Find("JoystickAxis").gameObject, true);
                            widget.Find("JoystickAxis/Label").GetComponent<UILabel>().text = button.joystick_axis;
                        }
                    }
                }

                //keyboard blocking
                if (button.keyboard_key_locked)
                {
                    SetActiveRecursively(widget.Find("lockKeyboard").gameObject, true);
                    SetActiveRecursively(widget.Find("KeyboardType").gameObject, false);

                    if (key.adv)
                    {
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvInfoLabelF").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvPointerF").gameObject, false);
                    }
                }
                else
                {
                    SetActiveRecursively(widget.Find("lockKeyboard").gameObject, false);
                }

                //joystick blocking
                if (button.joystick_key_locked)
                {
                    SetActiveRecursively(widget.Find("lockJoystick").gameObject, true);
                    SetActiveRecursively(widget.Find("JoystickType").gameObject, false);

                    if (key.adv)
                    {
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvInfoLabelE").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvPointerE").gameObject, false);
                    }
                }
                else
                {
                    SetActiveRecursively(widget.Find("lockJoystick").gameObject, false);
                }
            }
        }
    }

    public void KeyBindingsToggleShowUsed(GameObject f)
    {
        // The label names what the next click will do. While only used keys are shown it reads
        // Show all keys, and the full rebuild below applies the new filter.
        if (show_used_keybinds_only)
        {
            show_used_keybinds_only = false;
            f.transform.Find("Label").GetComponent<UILabel>().text = "Only show used keys";
        }
        else
        {
            show_used_keybinds_only = true;
            f.transform.Find("Label").GetComponent<UILabel>().text = "Show all keys";
        }
        ReCreateKeyBindItems();
    }

    /// <summary>
    /// f must be a direct child of a widget's root, since the match is against f.transform.parent.
    /// Any other object gives -1, and every caller then returns without acting.
    /// </summary>
    int FindKeyBindItemIndex(GameObject f)
    {
        for (int i = 0; i < keybind_items.Count; i++)
        {
            if (keybind_items[i].keybind_item == f.transform.parent)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// At most one item is expanded at a time. Clicking item A collapses every other item and flips
    /// A, so a second click on A leaves all collapsed.
    /// </summary>
    public void InputAdvanced(GameObject f)
    {
        int item_index = FindKeyBindItemIndex(f);
        if (item_index == -1)
            return;

        //show one advanced option only
        foreach (KeyBindItem key in keybind_items)
        {
            if (keybind_items[item_index] != key)
                key.adv = false;
        }

        keybind_items[item_index].adv = !keybind_items[item_index].adv;
        RefreshKeyBindItems();

        //reposition
        player_keybind_grid.BroadcastMessage("Play", true);
        vehicle_keybind_grid.BroadcastMessage("Play", true);
    }

    /// <summary>
    /// Passed by name to eInput.ChangeButtonInput as the callback, so the widgets are refreshed and
    /// laid out again once a new binding has been captured.
    /// </summary>
    public void ChangedInput()
    {
        //refresh
        RefreshKeyBindItems();

        //reposition
        player_keybind_grid.BroadcastMessage("Play", true);
        vehicle_keybind_grid.BroadcastMessage("Play", true);
    }

    public void KeyboardInvert(GameObject f)
    {
        int item_index = FindKeyBindItemIndex(f);
        if (item_index == -1)
            return;

        // The field name string must match the eInputButton member read in RefreshKeyBindItems;
        // the new value is the negation of the current one.
        input.SetInvertAxis(keybind_items[item_index].button, "keyboard_axis_invert", !keybind_items[item_index].button.keyboard_axis_invert);

        RefreshKeyBindItems();
    }

    public void JoystickInvert(GameObject f)
    {
        int item_index = FindKeyBindItemIndex(f);
        if (item_index == -1)
            return;

        // Only a refresh follows, because swapping the invert sprite does not change the widget's
        // size.
        input.SetInvertAxis(keybind_items[item_index].button, "joystick_axis_invert", !keybind_items[item_index].button.joystick_axis_invert);

        RefreshKeyBindItems();
    }

    /// <summary>
    /// The eight Change methods share one pattern. While eInput is capturing a binding, any of
    /// these clicks clears the input being captured, even if it belongs to another widget.
    /// Otherwise capture starts for the named field of this widget's button, and the clicked box's
    /// background is played.
    /// </summary>
    public void ChangeKeyboardKey(GameObject f)
    {
        int item_index = FindKeyBindItemIndex(f);
        if (item_index == -1)
            return;

        if (input.binding)
        {
            input.SetInputToNone(input.change_button, input.change_input_name);
        }
        else
        {
            // The string names the field that RefreshKeyBindItems later shows, here
            // button.keyboard_key on the KeyboardKey label.
            input.ChangeButtonInput(keybind_items[item_index].button, "keyboard_key", base.transform, "ChangedInput");
            f.transform.Find("Background").SendMessage("Play", false);
        }
    }

    public void ChangeKeyboardAxisLeftKey(GameObject f)
    {
        int item_index = FindKeyBindItemIndex(f);
        if (item_index == -1)
            return;

        if (input.binding)
        {
            input.SetInputToNone(input.change_button, input.change_input_name);
        }
        else
        {
            // keyboard_axis_left_key is shown only while the button's keyboard_axis_via_keys is
            // set.
            input.ChangeButtonInput(keybind_items[item_index].button, "keyboard_axis_left_key", base.transform, "ChangedInput");
            f.transform.Find("Background").SendMessage("Play", false);
        }
    }

    public void ChangeKeyboardAxisRightKey(GameObject f)
    {
        int item_index = FindKeyBindItemIndex(f);
        if (item_index == -1)
            return;

        if (input.binding)
        {
            input.SetInputToNone(input.change_button, input.change_input_name);
        }
        else
        {
            input.ChangeButtonInput(keybind_items[item_index].button, "keyboard_axis_right_key", base.transform, "ChangedInput");
            f.transform.Find("Background").SendMessage("Play", false);
        }
    }

    public void ChangeKeyboardAxis(GameObject f)
    {
        int item_index = FindKeyBindItemIndex(f);
        if (item_index == -1)
            return;

        if (input.binding)
        {
            input.SetInputToNone(input.change_button, input.change_input_name);
        }
        else
        {
            // keyboard_axis is the single axis name shown while keyboard_axis_via_keys is false.
            input.ChangeButtonInput(keybind_items[item_index].button, "keyboard_axis", base.transform, "ChangedInput");
            f.transform.Find("Background").SendMessage("Play", false);
        }
    }

    public void ChangeJoystickKey(GameObject f)
    {
        int item_index = FindKeyBindItemIndex(f);
        if (item_index == -1)
            return;

        if (input.binding)
        {
            input.SetInputToNone(input.change_button, input.change_input_name);
        }
        else
        {
            // joystick_key is shown only on digital buttons whose item is expanded.
            input.ChangeButtonInput(keybind_items[item_index].button, "joystick_key", base.transform, "ChangedInput");
            f.transform.Find("Background").SendMessage("Play", false);
        }
    }

    public void ChangeJoystickAxisLeftKey(GameObject f)
    {
        int item_index = FindKeyBindItemIndex(f);
        if (item_index == -1)
            return;

        if (input.binding)
        {
            input.SetInputToNone(input.change_button, input.change_input_name);
        }
        else
        {
            // The joystick axis key fields are shown only for expanded axes with
            // joystick_axis_via_keys set.
            input.ChangeButtonInput(keybind_items[item_index].button, "joystick_axis_left_key", base.transform, "ChangedInput");
            f.transform.Find("Background").SendMessage("Play", false);
        }
    }

    public void ChangeJoystickAxisRightKey(GameObject f)
    {
        int item_index = FindKeyBindItemIndex(f);
        if (item_index == -1)
            return;

        if (input.binding)
        {
            input.SetInputToNone(input.change_button, input.change_input_name);
        }
        else
        {
            input.ChangeButtonInput(keybind_items[item_index].button, "joystick_axis_right_key", base.transform, "ChangedInput");
            f.transform.Find("Background").SendMessage("Play", false);
        }
    }

    public void ChangeJoystickAxis(GameObject f)
    {
        int item_index = FindKeyBindItemIndex(f);
        if (item_index == -1)
            return;

        if (input.binding)
        {
            input.SetInputToNone(input.change_button, input.change_input_name);
        }
        else
        {
            // joystick_axis is shown for expanded axes while joystick_axis_via_keys is false.
            input.ChangeButtonInput(keybind_items[item_index].button, "joystick_axis", base.transform, "ChangedInput");
            f.transform.Find("Background").SendMessage("Play", false);
        }
    }

    public void ChangeKeyboardAxisType(GameObject f)
    {
        int item_index = FindKeyBindItemIndex(f);
        if (item_index == -1)
            return;

        // Uses ChangedInput rather than a bare refresh, because switching between one axis field
        // and two key fields changes the widget's layout.
        input.SetInputAxisType(keybind_items[item_index].button, "keyboard_axis_via_keys", !keybind_items[item_index].button.keyboard_axis_via_keys);
        ChangedInput();
    }

    public void ChangeJoystickAxisType(GameObject f)
    {
        int item_index = FindKeyBindItemIndex(f);
        if (item_index == -1)
            return;

        // Same as ChangeKeyboardAxisType for the joystick side.
        input.SetInputAxisType(keybind_items[item_index].button, "joystick_axis_via_keys", !keybind_items[item_index].button.joystick_axis_via_keys);
        ChangedInput();
    }

    public void ResetKeyBindings()
    {
        // The widgets are rebuilt rather than refreshed, so the item list and grids reflect the
        // reset buttons from scratch.
        input.ResetButtons();
        ReCreateKeyBindItems();
    }

    //generate the transform to be scaled by the master part scale or an other scale
    public Transform[] Connect(Transform connector_side_a, Transform connector_side_b)
    {
        Transform con_a = connector_side_a;
        Transform con_b = connector_side_b;

        // If side b's pivot (its connector's grandparent) is already kinematic, the two sides are
        // swapped, so the kinematic body stays where it is and the other body is moved.
        if (connector_side_b.parent.parent.rigidbody.isKinematic)
        {
            con_a = connector_side_b;
            con_b = connector_side_a;
        }

        return ConnectExt(con_a, con_b);
    }

    /// <summary>
    /// Moves the body behind connector b so that connector b sits on connector a. It returns
    /// {pivot_a, pivot_b, con_b}. Each connector is expected to sit two levels below its pivot:
    /// connector, then part (the mother), then pivot.
    /// </summary>
    public Transform[] ConnectExt(Transform connector_side_a, Transform connector_side_b)
    {
        Transform con_a = connector_side_a;
        Transform con_b = connector_side_b;

        //grab the pivots (the most top parents)
        Transform pivot_a = con_a.parent.parent;
        Transform pivot_b = con_b.parent.parent;

        //lock the entity a (treat as mother)
        pivot_b.rigidbody.isKinematic = true;

        //search all children of mother transform couple them up with it if no fixed joint has grandmother
        List<Transform> x = GetConnected(pivot_b, true);
        // pivot_b is made kinematic. Everything reachable from it through any joint is frozen,
        // parented under it and set back to its joint_mapper default pose, so it moves along when
        // pivot_b is repositioned.
        foreach (Transform con in x)
        {
            //setting
            con.rigidbody.isKinematic = true;
            con.parent = pivot_b;

            //use the defaults from the map because they are captured the moment before the unparent
            con.localEulerAngles = con.GetComponent<joint_mapper>().default_eulers;
            con.localPosition = con.GetComponent<joint_mapper>().default_pos;
        }

        //collect position, parent
        Transform b_grandmother = pivot_b.parent;
        // The original parents are saved so the hierarchy can be restored after the temporary
        // coupling; only world poses are meant to change.
        Transform b_mother = con_b.parent;
        Transform a_mother = con_a.parent;

        //unparent:
        pivot_b.parent = null;
        // con_b sits below pivot_b, so the chain must be cut before pivot_b can hang from con_b.
        // Reversing the order would try to make pivot_b a child of its own descendant.
        con_b.parent = null;
        con_a.parent = null;

        //generate the coupling
        pivot_b.parent = con_b;
        // Chain during the snap: con_a, then con_b, then pivot_b. Moving con_b now carries the
        // whole b body.
        con_b.parent = con_a;

        //reset the connection position
        con_b.localPosition = Vector3.zero;
        // Zeroing con_b's local pose puts connector b exactly on connector a with the same
        // orientation, and pivot_b follows.
        con_b.localEulerAngles = new Vector3(0, 0, 0);

        // If the two parts' centres end up closer than 0.9 units, the parts overlap. Connector b
        // is then turned 180 degrees about Y, and if they still overlap, 180 degrees about X
        // instead. Centres 0.4 apart trigger the first turn.
        if (Vector3.Distance(a_mother.position, b_mother.position) < 0.9F)
        {
            con_b.localEulerAngles = new Vector3(0, 180, 0);
            if (Vector3.Distance(a_mother.position, b_mother.position) < 0.9F)
            {
                con_b.localEulerAngles = new Vector3(180, 0, 0);
            }
        }

        //reset the parenting
        pivot_b.parent = b_grandmother;
        // Assigning parent keeps each world pose, so the snapped position of pivot_b survives
        // while the original hierarchy returns.
        con_b.parent = b_mother;
        con_a.parent = a_mother;

        //return the output        
        Transform[] x1 = new Transform[3];
        x1[0] = pivot_a;
        x1[1] = pivot_b;
        x1[2] = con_b;

        return x1;
    }

    /// <summary>
    /// Splits a jointed assembly into bodies. The first body is start plus everything reached from
    /// it through fixed joints. Parts attached through other joint types to members of that body
    /// start new bodies recursively.
    /// </summary>
    public List<CombinedBodie> GetCombinedBodies(Transform start)
    {
        List<CombinedBodie> list = new List<CombinedBodie>();

        CombinedBodie first_comb = new CombinedBodie();
        first_comb.parts = GetConnected(start, false);
        first_comb.parts.Insert(0, start);

        list.Add(first_comb);

        // p starts at 1, so start's own non-fixed joints are not followed; only those of the parts
        // fixed to it are.
        for (int p = 1; p < first_comb.parts.Count; p++)
        {
            List<Transform> s = GetConnectedNoFixedJoint(first_comb.parts[p]);
            foreach (Transform t in s)
            {
                list.AddRange(GetCombinedBodies(t));
            }
        }

        return list;
    }

    /// <summary>
    /// Depth-first list of bodies reached from mother_part, not including mother_part. Fixed joints
    /// are always followed; hinge, spring, character and configurable joints only when
    /// trough_joints is true. Nothing is marked as visited, so the joints must form a tree; a part
    /// reachable by two routes is listed twice.
    /// </summary>
    public List<Transform> GetConnected(Transform mother_part, bool trough_joints)
    {
        List<Transform> list = new List<Transform>();

        FixedJoint[] fix_joints = mother_part.GetComponents<FixedJoint>();
        foreach (FixedJoint fix in fix_joints)
        {
            Transform child = fix.connectedBody.transform;
            list.Add(child);
            List<Transform> grandchildren = GetConnected(child, trough_joints);
            list.AddRange(grandchildren);
        }

        if (trough_joints)
        {
            HingeJoint[] hinge_joints = mother_part.GetComponents<HingeJoint>();
            foreach (HingeJoint hinge in hinge_joints)
            {
                Transform child = hinge.connectedBody.transform;
                list.Add(child);
                List<Transform> grandchildren = GetConnected(child, trough_joints);
                list.AddRange(grandchildren);
            }

            SpringJoint[] spring_joints = mother_part.GetComponents<SpringJoint>();
            foreach (SpringJoint spring in spring_joints)
            {
                Transform child = spring.connectedBody.transform;
                list.Add(child);
                List<Transform> grandchildren = GetConnected(child, trough_joints);
                list.AddRange(grandchildren);
            }

            CharacterJoint[] char_joints = mother_part.GetComponents<CharacterJoint>();
            foreach (CharacterJoint spring in char_joints)
            {
                Transform child = spring.connectedBody.transform;
                list.Add(child);
                List<Transform> grandchildren = GetConnected(child, trough_joints);
                list.AddRange(grandchildren);
            }

            ConfigurableJoint[] conf_joints = mother_part.GetComponents<ConfigurableJoint>();
            foreach (ConfigurableJoint spring in conf_joints)
            {
                Transform child = spring.connectedBody.transform;
                list.Add(child);
                List<Transform> grandchildren = GetConnected(child, trough_joints);
                list.AddRange(grandchildren);
            }
        }

        return list;
    }

    /// <summary>
    /// Same walk, but it only follows hinge, spring, character and configurable joints, never fixed
    /// ones. It also excludes mother_part itself.
    /// </summary>
    public List<Transform> GetConnectedNoFixedJoint(Transform mother_part)
    {
        List<Transform> list = new List<Transform>();

        HingeJoint[] hinge_joints = mother_part.GetComponents<HingeJoint>();
        foreach (HingeJoint hinge in hinge_joints)
        {
            Transform child = hinge.connectedBody.transform;
            list.Add(child);
            List<Transform> grandchildren = GetConnectedNoFixedJoint(child);
            list.AddRange(grandchildren);
        }

        SpringJoint[] spring_joints = mother_part.GetComponents<SpringJoint>();
        foreach (SpringJoint spring in spring_joints)
        {
            Transform child = spring.connectedBody.transform;
            list.Add(child);
            List<Transform> grandchildren = GetConnectedNoFixedJoint(child);
            list.AddRange(grandchildren);
        }

        CharacterJoint[] char_joints = mother_part.GetComponents<CharacterJoint>();
        foreach (CharacterJoint spring in char_joints)
        {
            Transform child = spring.connectedBody.transform;
            list.Add(child);
            List<Transform> grandchildren = GetConnectedNoFixedJoint(child);
            list.AddRange(grandchildren);
        }

        ConfigurableJoint[] conf_joints = mother_part.GetComponents<ConfigurableJoint>();
        foreach (ConfigurableJoint spring in conf_joints)
        {
            Transform child = spring.connectedBody.transform;
            list.Add(child);
            List<Transform> grandchildren = GetConnectedNoFixedJoint(child);
            list.AddRange(grandchildren);
        }

        return list;
    }

    /// <summary>
    /// Turns every part reached through any joint by exactly 90 degrees about the axis dir through
    /// point. mother_part is not in that list and is not turned here.
    /// </summary>
    public void RotateConnected(Vector3 point, Vector3 dir, Transform mother_part)
    {
        List<Transform> s = GetConnected(mother_part, true);

        //me and my children
        foreach (Transform t in s)
        {
            t.RotateAround(point, dir, 90F);
        }
    }

    public void MoveConnected(Vector3 world_translation, Transform mother_part)
    {
        // Translates the same jointed parts in world space. mother_part itself is again not moved
        // by this call.
        List<Transform> s = GetConnected(mother_part, true);

        //me and my children
        foreach (Transform t in s)
        {
            t.Translate(world_translation, Space.World);
        }
    }

    //find the connected via position only used to connect nodes when loading a vehicle
    public Transform GetConnectedSideFromPosition(Vector3 pos, Transform searcher_side, Transform[] parts)
    {
        // parts holds containers, each container holds parts, and each part's direct children are
        // the connector sides searched. The first side within 0.05 units of pos that is not
        // searcher_side is returned.
        foreach (Transform parts_list in parts)
        {
            if (parts_list != null)
            {
                foreach (Transform transfo in parts_list)
                {
                    foreach (Transform side_connectors in transfo)
                    {
                        if (Vector3.Distance(side_connectors.position, pos) < 0.05F && side_connectors != searcher_side)
                        {
                            return side_connectors;
                        }
                    }
                }
            }
        }
        // Reached only when no side matched. searcher_side must have a parent and grandparent,
        // since the message names both.
        Debug.Log("could not find a connected side via position" + searcher_side.parent.parent.ToString() + "/" + searcher_side.parent.ToString() + "/" + searcher_side.ToString());
        return null;
    }

    /// <summary>
    /// Scans mother_part's siblings for any joint whose connected body is mother_part. break only
    /// leaves the inner loop, so if several siblings hold it, the last one scanned wins. The result
    /// is null when none does.
    /// </summary>
    public Joint GetJointThatHoldsTransform(Transform mother_part)
    {
        Transform container = mother_part.parent;
        Joint found = null;

        foreach (Transform child in container)
        {
            Joint[] jnts = child.GetComponents<Joint>();
            foreach (Joint jnt in jnts)
            {
                if (jnt.connectedBody.transform == mother_part)
                {
                    found = jnt;
                    break;
                }
            }
        }

        return found;
    }

    /// <summary>
    /// Like GetJointThatHoldsTransform, but returns the holder's transform. only_fixed_joint
    /// chooses between fixed joints alone and the other four joint types; the two sets are never
    /// searched together.
    /// </summary>
    public Transform GetTransformThatHoldsTransform(Transform mother_part, bool only_fixed_joint)
    {
        Transform container = mother_part.parent;

        // A part without a parent has no siblings to search, so this logs and returns null.
        if (container == null)
        {
            Debug.Log("no container found via : " + mother_part.gameObject.name);
            return null;
        }

        Transform found = null;

        foreach (Transform child in container)
        {
            if (only_fixed_joint)
            {
                FixedJoint[] fix_joints = child.GetComponents<FixedJoint>();
                foreach (FixedJoint fix in fix_joints)
                {
                    if (fix.connectedBody.transform == mother_part)
                    {
                        found = fix.transform;
                        break;
                    }
                }
            }
            else
            {
                // Among the four types checked, a later match overwrites an earlier one, and so do
                // later siblings.
                HingeJoint[] hinge_joints = child.GetComponents<HingeJoint>();
                foreach (HingeJoint hinge in hinge_joints)
                {
                    if (hinge.connectedBody.transform == mother_part)
                    {
                        found = hinge.transform;
                        break;
                    }
                }

                SpringJoint[] spring_joints = child.GetComponents<SpringJoint>();
                foreach (SpringJoint spring in spring_joints)
                {
                    if (spring.connectedBody.transform == mother_part)
                    {
                        found = spring.transform;
                        break;
                    }
                }

                CharacterJoint[] char_joints = child.GetComponents<CharacterJoint>();
                foreach (CharacterJoint spring in char_joints)
                {
                    if (spring.connectedBody.transform == mother_part)
                    {
                        found = spring.transform;
                        break;
                    }
                }

                ConfigurableJoint[] conf_joints = child.GetComponents<ConfigurableJoint>();
                foreach (ConfigurableJoint spring in conf_joints)
                {
                    if (spring.connectedBody.transform == mother_part)
                    {
                        found = spring.transform;
                        break;
                    }
                }
            }
        }

        return found;
    }

    //copy the transform
    public void CopyJoint(Transform obj_to, Transform obj_from)
    {
        // For each of the four joint types present on obj_from, a new joint of that type is added
        // to obj_to. Only the first component of each type and only the properties listed below
        // are copied. Fixed joints are not copied.
        if (obj_from.GetComponent<HingeJoint>() != null)
        {
            HingeJoint hinge_from = obj_from.GetComponent<HingeJoint>();
            HingeJoint hinge_to = obj_to.gameObject.AddComponent<HingeJoint>();

            hinge_to.anchor = hinge_from.anchor;
            hinge_to.axis = hinge_from.axis;

            hinge_to.useLimits = hinge_from.useLimits;
            hinge_to.limits = hinge_from.limits;

            hinge_to.useSpring = hinge_from.useSpring;
            hinge_to.spring = hinge_from.spring;

            // The connected body is copied as well, so the new joint links obj_to to the same body
            // the source joint held.
            hinge_to.connectedBody = hinge_from.connectedBody;
        }

        if (obj_from.GetComponent<SpringJoint>() != null)
        {
            SpringJoint spring_from = obj_from.GetComponent<SpringJoint>();
            SpringJoint spring_to = obj_to.gameObject.AddComponent<SpringJoint>();

            spring_to.anchor = spring_from.anchor;
            spring_to.spring = spring_from.spring;
            spring_to.damper = spring_from.damper;
            spring_to.minDistance = spring_from.minDistance;
            spring_to.maxDistance = spring_from.maxDistance;

            spring_to.connectedBody = spring_from.connectedBody;
        }

        if (obj_from.GetComponent<CharacterJoint>() != null)
        {
            CharacterJoint char_from = obj_from.GetComponent<CharacterJoint>();
            CharacterJoint char_to = obj_to.gameObject.AddComponent<CharacterJoint>();

            char_to.anchor = char_from.anchor;
            char_to.axis = char_from.axis;

            char_to.swingAxis = char_from.swingAxis;
            char_to.swing1Limit = char_from.swing1Limit;
            char_to.swing2Limit = char_from.swing2Limit;
            char_to.lowTwistLimit = char_from.lowTwistLimit;
            char_to.highTwistLimit = char_from.highTwistLimit;

            char_to.connectedBody = char_from.connectedBody;
        }

        if (obj_from.GetComponent<ConfigurableJoint>() != null)
        {
            ConfigurableJoint conf_from = obj_from.GetComponent<ConfigurableJoint>();
            ConfigurableJoint conf_to = obj_to.gameObject.AddComponent<ConfigurableJoint>();

            conf_to.anchor = conf_from.anchor;
            conf_to.axis = conf_from.axis;
            conf_to.secondaryAxis = conf_from.secondaryAxis;

            conf_to.angularXMotion = conf_from.angularXMotion;
            conf_to.angularYMotion = conf_from.angularYMotion;
            conf_to.angularZMotion = conf_from.angularZMotion;

            conf_to.xMotion = conf_from.xMotion;
            conf_to.yMotion = conf_from.yMotion;
            conf_to.zMotion = conf_from.zMotion;

            conf_to.linearLimit = conf_from.linearLimit;
            conf_to.targetPosition = conf_from.targetPosition;

            conf_to.connectedBody = conf_from.connectedBody;
        }
    }

    //set new transform
    public void SetHingeJoint(Transform obj_to, HingeJoint from_hinge)
    {
        // Adds a hinge to obj_to with the given hinge's anchor, axis, limits, spring and connected
        // body; the source joint itself is left unchanged.
        HingeJoint hinge_to = obj_to.gameObject.AddComponent<HingeJoint>();

        hinge_to.anchor = from_hinge.anchor;
        hinge_to.axis = from_hinge.axis;

        hinge_to.useLimits = from_hinge.useLimits;
        hinge_to.limits = from_hinge.limits;

        hinge_to.useSpring = from_hinge.useSpring;
        hinge_to.spring = from_hinge.spring;

        hinge_to.connectedBody = from_hinge.connectedBody;
    }

    public void SetSpringJoint(Transform obj_to, SpringJoint from_spring)
    {
        // Copies anchor, spring strength, damper, distance range and connected body into a new
        // spring joint on obj_to.
        SpringJoint spring_to = obj_to.gameObject.AddComponent<SpringJoint>();

        spring_to.anchor = from_spring.anchor;
        spring_to.spring = from_spring.spring;
        spring_to.damper = from_spring.damper;
        spring_to.minDistance = from_spring.minDistance;
        spring_to.maxDistance = from_spring.maxDistance;

        spring_to.connectedBody = from_spring.connectedBody;
    }

    public void SetCharacterJoint(Transform obj_to, CharacterJoint from_char)
    {
        // Copies anchor, axes, the swing and twist limits and the connected body into a new
        // character joint on obj_to.
        CharacterJoint char_to = obj_to.gameObject.AddComponent<CharacterJoint>();

        char_to.anchor = from_char.anchor;
        char_to.axis = from_char.axis;

        char_to.swingAxis = from_char.swingAxis;
        char_to.swing1Limit = from_char.swing1Limit;
        char_to.swing2Limit = from_char.swing2Limit;
        char_to.lowTwistLimit = from_char.lowTwistLimit;
        char_to.highTwistLimit = from_char.highTwistLimit;

        char_to.connectedBody = from_char.connectedBody;
    }

    public void SetConfigurableJoint(Transform obj_to, ConfigurableJoint from_config)
    {
        // Copies axes, motion modes, linear limit, target position and connected body; other
        // configurable joint settings keep their defaults.
        ConfigurableJoint conf_to = obj_to.gameObject.AddComponent<ConfigurableJoint>();

        conf_to.anchor = from_config.anchor;
        conf_to.axis = from_config.axis;
        conf_to.secondaryAxis = from_config.secondaryAxis;

        conf_to.angularXMotion = from_config.angularXMotion;
        conf_to.angularYMotion = from_config.angularYMotion;
        conf_to.angularZMotion = from_config.angularZMotion;

        conf_to.xMotion = from_config.xMotion;
        conf_to.yMotion = from_config.yMotion;
        conf_to.zMotion = from_config.zMotion;

        conf_to.linearLimit = from_config.linearLimit;
        conf_to.targetPosition = from_config.targetPosition;

        conf_to.connectedBody = from_config.connectedBody;
    }

    //combine meshfilters
    public Mesh Flatten(Transform[] parts)
    {
        //make a container transform to save time in the combine
        Transform buff_container = Instantiate(empty_container, Vector3.zero, Quaternion.identity) as Transform;

        // Flatten merges the meshes of the given parts into one mesh centred on the origin. It
        // moves the parts under a temporary container at the origin, shifts the container by minus
        // their average position, combines, then puts every part back under its old parent with
        // its old local pose.
        List<Transform> save_parents = new List<Transform>();

        //get a list of the original parents to return the transforms later and subtract the center
        foreach (Transform part in parts)
        {
            //we are unparenting, itll mess up the localEulerAngles and localPosition
            save_parents.Add(part.parent);
            // Assigning parent keeps world poses, so the old local values are saved and rewritten.
            // Each part is thereby placed under the container as it sat under its old parent.
            Vector3 store_pos = part.localPosition;
            Vector3 store_eulers = part.localEulerAngles;

            part.parent = buff_container;

            part.localPosition = store_pos;
            part.localEulerAngles = store_eulers;
        }

        //subtract the center so the collider is centered as well
        Vector3 center = GetCenterFromParts(parts);
        // Example: parts now at (0,0,0) and (2,0,0) average to (1,0,0). The container moves to
        // (-1,0,0), so the combined mesh spans -1 to 1 on X.
        buff_container.Translate(-center, Space.World);

        //get all the meshfilters
        List<MeshFilter> meshfilters = new List<MeshFilter>();
        foreach (Transform part in parts)
        {
            // Every mesh filter on each part and its descendants is included;
            // GetComponentsInChildren without arguments leaves inactive objects out.
            MeshFilter[] mfs = part.GetComponentsInChildren<MeshFilter>();
            foreach (MeshFilter mf in mfs)
            {
                meshfilters.Add(mf);
            }
        }

        //combine
        CombineInstance[] combiners = new CombineInstance[meshfilters.Count];
        for (int i = 0; i < meshfilters.Count; i++)
        {
            combiners[i].mesh = meshfilters[i].sharedMesh;
            // The world matrix of each filter, taken while the container is shifted, bakes both
            // the part's pose and the centring into the combined vertices.
            combiners[i].transform = meshfilters[i].transform.localToWorldMatrix;
        }

        //combined output
        Mesh combined_output = new Mesh();
        combined_output.CombineMeshes(combiners);

        //return the transforms to their original parents
        for (int i = 0; i < save_parents.Count; i++)
        {
            //we are reparenting, but itll mess up the localEulerAngles and localPosition
            Vector3 store_pos1 = parts[i].localPosition;
            Vector3 store_eulers1 = parts[i].localEulerAngles;

            // The reverse of the earlier move: the local values under the container are rewritten
            // under the old parent, so every part returns to its old local pose.
            parts[i].parent = save_parents[i];

            parts[i].localPosition = store_pos1;
            parts[i].localEulerAngles = store_eulers1;
        }

        Destroy(buff_container.gameObject);

        // The bounds are recalculated so the returned mesh reports the extent of its centred
        // vertices.
        combined_output.RecalculateBounds();
        return combined_output;
    }

    /// <summary>
    /// Plain average of world positions. An empty array returns Vector3.zero.
    /// </summary>
    public Vector3 GetCenterFromParts(Transform[] parts)
    {
        //center
        Vector3 center = Vector3.zero;

        if (parts.Length > 0)
        {
            foreach (Transform part in parts)
            {
                center += part.position;
            }
            // Example: positions (0,0,0), (4,0,0) and (2,3,0) sum to (6,3,0), giving a centre of
            // (2,1,0).
            center /= parts.Length;
        }

        return center;
    }

    //get a list of nodes for the camera
    public Vector3[] GetPartNodePositions(Transform[] parts)
    {
        //make a container transform to save time in the combine
        Transform buff_container = Instantiate(empty_container, Vector3.zero, Quaternion.identity) as Transform;

        // Uses the same temporary centring as Flatten, but collects node positions instead of
        // meshes. Only the direct children of each part are examined.
        List<Transform> save_parents = new List<Transform>();

        //get a list of the original parents to return the transforms later and subtract the center
        foreach (Transform part in parts)
        {
            //we are unparenting, itll mess up the localEulerAngles and localPosition
            save_parents.Add(part.parent);
            Vector3 store_pos = part.localPosition;
            Vector3 store_eulers = part.localEulerAngles;

            part.parent = buff_container;

            part.localPosition = store_pos;
            part.localEulerAngles = store_eulers;
        }

        //subtract the center
        Vector3 center = GetCenterFromParts(parts);
        buff_container.Translate(-center, Space.World);

        //grab nodes
        List<Vector3> node_positions = new List<Vector3>();
        foreach (Transform part in buff_container)
        {
            foreach (Transform node in part)
            {
                //find in the children named start_node or end_part or child with that terminology
                if (node.gameObject.name == "start_node(Clone)" || node.gameObject.name == "end_part(Clone)" || node.gameObject.name.Contains("node"))
                {
                    // Read while the container is still shifted, so each position is relative to
                    // the parts' average position, matching the centring of Flatten.
                    Vector3 node_pos = node.position;
                    node_positions.Add(node_pos);
                }
            }
        }

        //return the transforms to their original parents
        for (int i = 0; i < save_parents.Count; i++)
        {
            //we are reparenting, but itll mess up the localEulerAngles and localPosition
            Vector3 store_pos1 = parts[i].localPosition;
            Vector3 store_eulers1 = parts[i].localEulerAngles;

            parts[i].parent = save_parents[i];

            parts[i].localPosition = store_pos1;
            parts[i].localEulerAngles = store_eulers1;
        }

        Destroy(buff_container.gameObject);

        return node_positions.ToArray();
    }

    /// <summary>
    /// Writes a mesh into the compact layout that ReadMesh reads. A null mesh logs and returns
    /// null.
    /// </summary>
    public byte[] WriteMesh(Mesh mesh)
    {
        if (!mesh)
        {
            print("No mesh given!");
            return null;
        }

        Vector3[] vertices = mesh.vertices;
        Vector3[] normals = mesh.normals;
        Vector2[] uv = mesh.uv;
        int[] tris = mesh.triangles;

        //determine mesh data that are present in the mesh so we only save what we really need
        int format = 1;
        if (normals.Length > 0)
            format = 2;
        if (uv.Length > 0)
            format = 3;

        //create a stream/writer
        MemoryStream o_stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(o_stream);

        //write header
        ushort numVerts = (ushort)vertices.Length;
        // Header: three 16-bit values for vertex count, triangle count and format. Counts above
        // 65535 do not fit in that field.
        ushort numTris = (ushort)(tris.Length / 3);

        writer.Write(numVerts);
        writer.Write(numTris);
        writer.Write((ushort)format);

        //write data
        WriteVector3Array16bit(vertices, writer);
        // Order after the header: 16-bit vertices with their bounds, then one byte per normal
        // component, then 16-bit UVs with their bounds. Empty normal or UV arrays write nothing.
        WriteVector3ArrayBytes(normals, writer);
        WriteVector2Array16bit(uv, writer);

        //tris
        foreach (int i in tris)
        {
            // Each triangle index is stored as an unsigned 16-bit value, the same width ReadMesh
            // reads back.
            ushort s = (ushort)i;
            writer.Write(s);
        }

        // MemoryStream.ToArray still works after the writer closes the stream, so the bytes are
        // taken afterwards.
        writer.Close();

        return o_stream.ToArray();
    }

    //compress to bytes
    private static void WriteVector3ArrayBytes(Vector3[] arr, BinaryWriter buf)
    {
        foreach (Vector3 p in arr)
        {
            // Maps -1..1 onto bytes: -1 gives 1, 0 gives 128 and 1 gives 255, with values outside
            // that range clamped.
            byte bx = (byte)Mathf.Clamp(p.x * 127.0f + 128.0f, 0.0f, 255.0f);
            byte by = (byte)Mathf.Clamp(p.y * 127.0f + 128.0f, 0.0f, 255.0f);
            byte bz = (byte)Mathf.Clamp(p.z * 127.0f + 128.0f, 0.0f, 255.0f);

            buf.Write(bx);
            buf.Write(by);
            buf.Write(bz);
        }
    }

    //compress to 16 bit
    private static void WriteVector3Array16bit(Vector3[] arr, BinaryWriter buf)
    {
        //get bounds
        if (arr.Length == 0) return; //nothing to write
        // The bounds start with a tiny size around the first point, so max - min is never zero on
        // any axis, even when every point shares a coordinate.
        Bounds b = new Bounds(arr[0], new Vector3(0.001f, 0.001f, 0.001f));
        foreach (Vector3 p in arr)
        {
            b.Encapsulate(p);
        }

        //write out bounding info
        Vector3 min = b.min;
        Vector3 max = b.max;

        // The six floats are written in the same min/max order that ReadVector3Array16bit reads.
        buf.Write(min.x);
        buf.Write(max.x);
        buf.Write(min.y);
        buf.Write(max.y);
        buf.Write(min.z);
        buf.Write(max.z);

        foreach (Vector3 p in arr)
        {
            // Each coordinate becomes its fraction of the box times 65535. With min.x -0.0005 and
            // max.x 2, x = 1 gives about 32776.
            float fx = (p.x - min.x) / (max.x - min.x) * 65535.0f;
            float fy = (p.y - min.y) / (max.y - min.y) * 65535.0f;
            float fz = (p.z - min.z) / (max.z - min.z) * 65535.0f;

            fx = Mathf.Clamp(fx, 0.0f, 65535.0f);
            fy = Mathf.Clamp(fy, 0.0f, 65535.0f);
            fz = Mathf.Clamp(fz, 0.0f, 65535.0f);

            ushort cx = (ushort)fx;
            ushort cy = (ushort)fy;
            ushort cz = (ushort)fz;

            buf.Write(cx);
            buf.Write(cy);
            buf.Write(cz);
        }
    }

    private static void WriteVector2Array16bit(Vector2[] arr, BinaryWriter buf)
    {
        //get bounds
        Vector2 min, max;
        if (arr.Length == 0) return; //nothing to write
        // The UV box is padded by 0.001 on each side. For UVs spanning 0 to 1 the box is -0.001 to
        // 1.001, and 0.5 stores as 32767.
        min = arr[0] - new Vector2(0.001f, 0.001f);
        max = arr[0] + new Vector2(0.001f, 0.001f);
        foreach (Vector2 p in arr)
        {
            min.x = Mathf.Min(min.x, p.x);
            min.y = Mathf.Min(min.y, p.y);
            max.x = Mathf.Max(max.x, p.x);
            max.y = Mathf.Max(max.y, p.y);
        }

        //write out bounding info
        buf.Write(min.x);
        buf.Write(max.x);
        buf.Write(min.y);
        buf.Write(max.y);

        foreach (Vector2 p in arr)
        {
            // Unlike the Vector3 writer, these values are not clamped before the cast; the padding
            // keeps every point inside the box.
            float fx = (p.x - min.x) / (max.x - min.x) * 65535.0f;
            float fy = (p.y - min.y) / (max.y - min.y) * 65535.0f;

            ushort cx = (ushort)fx;
            ushort cy = (ushort)fy;

            buf.Write(cx);
            buf.Write(cy);
        }
    }

    /// <summary>
    /// Rebuilds a mesh from bytes written by WriteMesh. The header, the vertex block with its
    /// bounds, the optional normal and UV blocks, and the triangle indices are read in the same
    /// order they were written.
    /// </summary>
    public Mesh ReadMesh(byte[] bytes)
    {
        //probably too small to be a valid mesh
        if (bytes == null || bytes.Length < 5)
        {
            print("Invalid mesh file!");
            return null;
        }

        // The header alone takes 6 bytes; the guard above only rejects null input or input shorter
        // than 5 bytes.
        BinaryReader buf = new BinaryReader(new MemoryStream(bytes));

        //header
        int vertexCount = buf.ReadUInt16();
        // Read as unsigned 16-bit values, so the counts can never be negative. The checks below
        // cap them at 64000.
        int triangleCount = buf.ReadUInt16();
        int dataFlags = buf.ReadUInt16();

        //some simple sanity checking
        if (vertexCount < 0 || vertexCount > 64000)
        {
            print("Invalid vertex count in the mesh data!");
            return null;
        }
        if (triangleCount < 0 || triangleCount > 64000)
        {
            print("Invalid triangle count in the mesh data!");
            return null;
        }
        // Flags from 1 to 15 are accepted, but only the tests for more than 1 (normals) and more
        // than 2 (UVs) matter below.
        if (dataFlags < 1 || dataFlags > 15)
        {
            print("Invalid vertex format in the mesh data!");
            return null;
        }

        Mesh mesh = new Mesh();

        //vertices are always there
        Vector3[] vertices = new Vector3[vertexCount];
        // Vertices are read first, and the vertex count also sizes the normal and UV arrays.
        ReadVector3Array16bit(vertices, buf);
        mesh.vertices = vertices;

        //normals are optional
        if (dataFlags > 1)
        {
            // Normals exist only from format 2, written as three bytes per vertex with no bounds
            // block.
            Vector3[] normals = new Vector3[vertexCount];
            ReadVector3ArrayBytes(normals, buf);
            mesh.normals = normals;
        }

        //uvs are optional too
        if (dataFlags > 2)
        {
            // UVs are read only for format 3, after the normals block.
            Vector2[] uvs = new Vector2[vertexCount];
            ReadVector2Array16bit(uvs, buf);
            mesh.uv = uvs;
        }

        //triangles
        int i;
        // Three 16-bit indices per triangle, in the order they were written.
        int[] tris = new int[triangleCount * 3];
        for (i = 0; i < triangleCount; i++)
        {
            tris[i * 3] = buf.ReadUInt16();
            tris[i * 3 + 1] = buf.ReadUInt16();
            tris[i * 3 + 2] = buf.ReadUInt16();
        }
        mesh.triangles = tris;

        // RecalculateNormals runs last, so the mesh ends up with normals computed from its
        // triangles, whatever normal block was read.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        buf.Close();

        return mesh;
    }

    /// <summary>
    /// Inverse of WriteVector3Array16bit: value / 65535 times the box size plus min. An empty array
    /// reads nothing, matching a writer that wrote no bounds for it.
    /// </summary>
    private static void ReadVector3Array16bit(Vector3[] arr, BinaryReader buf)
    {
        //read out bounding info
        int count = arr.Length;
        if (count == 0) return; //nothing to read
        Vector3 min = new Vector3();
        Vector3 max = new Vector3();
        min.x = buf.ReadSingle();
        max.x = buf.ReadSingle();
        min.y = buf.ReadSingle();
        max.y = buf.ReadSingle();
        min.z = buf.ReadSingle();
        max.z = buf.ReadSingle();

        for (int i = 0; i < count; i++)
        {
            ushort cx = buf.ReadUInt16();
            ushort cy = buf.ReadUInt16();
            ushort cz = buf.ReadUInt16();

            // Example: with min.x -0.0005 and max.x 2, a stored 32776 reads back as about 1.00001.
            float x = ((float)cx / 65535.0f) * (max.x - min.x) + min.x;
            float y = ((float)cy / 65535.0f) * (max.y - min.y) + min.y;
            float z = ((float)cz / 65535.0f) * (max.z - min.z) + min.z;
            arr[i] = new Vector3(x, y, z);
        }
    }

    private static void ReadVector2Array16bit(Vector2[] arr, BinaryReader buf)
    {
        //read out bounding info
        int count = arr.Length;
        // Reads the four bounds floats only when there is at least one UV, mirroring the writer's
        // early return.
        if (count == 0) return; //nothing to read
        Vector2 min, max;
        min.x = buf.ReadSingle();
        max.x = buf.ReadSingle();
        min.y = buf.ReadSingle();
        max.y = buf.ReadSingle();

        for (int i = 0; i < count; i++)
        {
            ushort cx = buf.ReadUInt16();
            ushort cy = buf.ReadUInt16();
            float x = (float)cx / 65535.0f * (max.x - min.x) + min.x;
            float y = (float)cy / 65535.0f * (max.y - min.y) + min.y;
            arr[i] = new Vector2(x, y);
        }
    }

    private static void ReadVector3ArrayBytes(Vector3[] arr, BinaryReader buf)
    {
        int count = arr.Length;
        for (int i = 0; i < count; i++)
        {
            byte bx = buf.ReadByte();
            byte by = buf.ReadByte();
            byte bz = buf.ReadByte();
            // Inverse of the byte packing: 1 reads as -1, 128 as 0 and 255 as 1.
            float x = ((float)bx - 128f) / 127f;
            float y = ((float)by - 128f) / 127f;
            float z = ((float)bz - 128f) / 127f;
            arr[i] = new Vector3(x, y, z);
        }
    }

    /// <summary>
    /// Layout: a 16-bit node count, then the same bounded 16-bit vector block that WriteMesh uses
    /// for vertices. An empty array writes only the count 0.
    /// </summary>
    public byte[] WriteNodes(Vector3[] nodes)
    {
        //create a stream/writer
        MemoryStream o_stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(o_stream);

        //write header
        ushort node_count = (ushort)nodes.Length;
        writer.Write(node_count);

        //write data
        WriteVector3Array16bit(nodes, writer);

        writer.Close();

        return o_stream.ToArray();
    }

    /// <summary>
    /// Reads a node count, then that many packed vectors. A count of 0 returns an empty array
    /// without reading any bounds.
    /// </summary>
    public Vector3[] ReadNodes(byte[] bytes)
    {
        BinaryReader buf = new BinaryReader(new MemoryStream(bytes));

        //header
        int nodeCount = buf.ReadUInt16();

        Vector3[] nodes = new Vector3[nodeCount];
        ReadVector3Array16bit(nodes, buf);

        return nodes;
    }

    /// <summary>
    /// Set when the left button is pressed over a UI object; while set, MouseIngame reports false.
    /// </summary>
    private bool mouse_ingame_wait = false;

    /// <summary>
    /// Clearing waits until the end of the frame, so MouseIngame still reports false on the frame
    /// the button is released.
    /// </summary>
    IEnumerator EndMouseWait()
    {
        yield return new WaitForEndOfFrame();
        mouse_ingame_wait = false;
    }

    //GUI no hover ect
    public bool MouseIngame()
    {
        // True only when no UI object is hovered, the cursor is not locked and no press that
        // started over the UI is pending. A drag begun on a panel and released over the scene does
        // not count as a scene click.
        if (UICamera.hoveredObject == null && !Screen.lockCursor && !mouse_ingame_wait)
            return true;

        // The release is only noticed if MouseIngame is called on that frame; otherwise the wait
        // stays set until a later release is seen.
        if (mouse_ingame_wait && Input.GetMouseButtonUp(0))
        {
            StartCoroutine(EndMouseWait());
        }

        if (UICamera.hoveredObject != null && Input.GetMouseButtonDown(0))
        {
            mouse_ingame_wait = true;
        }

        return false;
    }

    //gets the nearest distance
    public Transform GetHover()
    {
        // Casts three rays from the mouse and returns whichever of connector, rotator or physical
        // part was hit nearest. Misses report 999999.
        Transform[] hovered = new Transform[3];
        hovered[0] = GetHoverConnector();
        hovered[1] = GetHoverConnectorRotator();
        hovered[2] = GetHoverPhyPart();

        float[] distances = new float[3];
        distances[0] = GetDistConnector();
        distances[1] = GetDistConnectorRotator();
        distances[2] = GetDistPhyPart();

        //find smallest dist
        float smallest = 9999999F;
        Transform asmallest = null;
        // Strict less-than gives ties to the earlier entry. If all three miss, the first entry
        // wins with 999999, and its transform is null.
        for (int i = 0; i < 3; i++)
        {
            if (distances[i] < smallest)
            {
                asmallest = hovered[i];
                smallest = distances[i];
            }
        }

        return asmallest;
    }

    //rotator has priority in case
    public Transform GetHoverRotatorPriority()
    {
        // Builds the same three candidates and picks the nearest with the same strict comparison
        // as GetHover.
        Transform[] hovered = new Transform[3];
        hovered[0] = GetHoverConnector();
        hovered[1] = GetHoverConnectorRotator();
        hovered[2] = GetHoverPhyPart();

        float[] distances = new float[3];
        distances[0] = GetDistConnector();
        distances[1] = GetDistConnectorRotator();
        distances[2] = GetDistPhyPart();

        //find smallest dist
        float smallest = 9999999F;
        Transform asmallest = null;
        for (int i = 0; i < 3; i++)
        {
            if (distances[i] < smallest)
            {
                asmallest = hovered[i];
                smallest = distances[i];
            }
        }

        return asmallest;
    }
    //conn has prio
    public Transform GetHoverConnectorPriority()
    {
        // Considers only connector and rotator. The rotator distance is reduced by 0.02, so a
        // connector at 5.00 and a rotator at 5.01 yield the rotator. A lone connector hit still
        // wins, and two misses give null.
        Transform[] hovered = new Transform[2];
        hovered[0] = GetHoverConnector();
        hovered[1] = GetHoverConnectorRotator();

        float[] distances = new float[2];
        distances[0] = GetDistConnector();
        distances[1] = GetDistConnectorRotator() - 0.02F; // -0.02 gives the rotator priority

        Transform vall = null;
        if (distances[0] < distances[1] && hovered[0] != null)
        {
            vall = hovered[0];
        }
        else
        {
            if (hovered[1] != null)
                vall = hovered[1];
        }
        
        return vall;
    }

    //connectorlayer
    Transform GetHoverConnector()
    {
        // Each hover helper casts up to 200 units from Camera.main through the mouse position.
        // Camera.main needs a camera tagged MainCamera.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 200, connector_layer))
        {
            return hit.transform;
        }
        return null;
    }
    /// <summary>
    /// Joint-layer counterpart of GetHoverConnector, using connector_joint_layer.
    /// </summary>
    Transform GetHoverConnectorJoint()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 200, connector_joint_layer))
        {
            return hit.transform;
        }
        return null;
    }

    //rotatorlayer
    Transform GetHoverConnectorRotator()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 200, connector_rotator_layer))
        {
            return hit.transform;
        }
        return null;
    }

    //part rb layer
    public Transform GetHoverPhyPart()
    {
        //if we already hit connector or cannections we return null
        if (GetHoverConnectorRotator() != null)
            return null;
        // A part is never reported while a connector or rotator is under the mouse, even one lying
        // behind the part.
        if (GetHoverConnector() != null)
            return null;

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 200, phy_part_layer))
        {
            return hit.transform;
        }
        return null;
    }

    //gui selectors
    public Transform GetHoverComponentSelector()
    {
        // The two selector lookups return the nearest hit on their own layer, or null when nothing
        // is hit within 200 units.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 200, component_selector_layer))
        {
            return hit.transform;
        }
        return null;
    }
    public Transform GetHoverLinkSelector()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 200, link_selector_layer))
        {
            return hit.transform;
        }
        return null;
    }

    //part layers
    public Transform GetHoverPart(Transform hover)
    {
        Transform grab_part = null;

        //check if we hit a leg (lay above all parts)
        RaycastHit hits2;
        // Casts straight down from 3 units above hover for 6 units, so only part_layer colliders
        // within 3 units above or below hover.position are found.
        if (Physics.Raycast(hover.position + Vector3.up * 3, Vector3.up * -1, out hits2, 6, part_layer))
            grab_part = hits2.transform;

        return grab_part;
    }


    //get distances
    float GetDistConnector()
    {
        // Every distance helper returns 999999 on a miss, a value beyond any real hit in a
        // 200-unit cast.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 200, connector_layer))
        {
            return hit.distance;
        }
        return 999999;
    }
    float GetDistConnectorJoint()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 200, connector_joint_layer))
        {
            return hit.distance;
        }
        return 999999;
    }
    float GetDistConnectorRotator()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 200, connector_rotator_layer))
        {
            return hit.distance;
        }
        return 999999;
    }
    float GetDistPhyPart()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 200, phy_part_layer))
        {
            return hit.distance;
        }
        return 999999;
    }

    /// <summary>
    /// Name of the centre panel opened last by SwitchToPanel, or empty once ClosePanel runs. Update
    /// uses it to route the back button.
    /// </summary>
    string cur_open_panel = string.Empty;
    /// <summary>
    /// Starts true, so CloseImageManual returns to the game unless ShowImageManualT opened the
    /// image.
    /// </summary>
    bool tutorial_image_from_sideviewpanel = true;

    /// <summary>
    /// Closes every listed panel, opens CenterAnchor/&lt;panelname&gt;, and opens the matching
    /// background. It records the name and disables player control. panelname must name a child of
    /// CenterAnchor.
    /// </summary>
    public void SwitchToPanel(string panelname)
    {
        foreach (Transform panel in panel_transforms)
        {
            panel.SendMessage("Play", true);
        }

        menu_camera.Find("CenterAnchor/" + panelname).SendMessage("Play", false);

        // Any name containing Manual, including ManualImagePanel, gets the manual background; all
        // others get the main background.
        if (panelname.Contains("Manual"))
        {
            menu_camera.Find("CenterAnchor/ManualBackgroundPanel").SendMessage("Play", false);
        }
        else
        {
            menu_camera.Find("CenterAnchor/MainBackgroundPanel").SendMessage("Play", false);
        }

        cur_open_panel = panelname;
        transform.SendMessage("DisableControle");
    }

    public void ClosePanel(string panelname)
    {
        // Only the named panel is closed. Backgrounds are left to the caller, as CloseManual and
        // CloseMenu do.
        menu_camera.Find("CenterAnchor/" + panelname).SendMessage("Play", true);
        cur_open_panel = string.Empty;
        transform.SendMessage("EnableControle");
    }

    public void TakeVehiclePicture()
    {
        // Writes to the same path that SwitchToMainCreator loads the picture from.
        // File.WriteAllBytes does not create folders, so persistentDataPath/<name>/Vehicles must
        // already exist.
        string pix_url = Application.persistentDataPath + "/" + pers.current_vehiclename + "/Vehicles/" + pers.current_vehiclename + "_img.png";

        byte[] bytes = pers.CameraTakeScreenshot(Camera.main, 256, 256);
        File.WriteAllBytes(pix_url, bytes);

        Texture2D new_tex = new Texture2D(256,256);
        // The picture is read back from the file just written rather than taken from the
        // screenshot bytes.
        new_tex.LoadImage(File.ReadAllBytes(pix_url));
        menu_camera.Find("LeftTopAnchor/MainPanel/MainCreatorPanel/PictureButton/Picture").GetComponent<UITexture>().mainTexture = new_tex;
        menu_camera.Find("LeftTopAnchor/MainPanel/MainCreatorPanel/PictureButton/Picture").GetComponent<UITexture>().MarkAsChanged();
    }

    //returns full filename of the highest versioned file
    public string GetNewestFile(string path, string returner_text)
    {
        // Among the .txt files in path whose names contain returner_text followed by a comma,
        // returns the name (without folder or extension) that has the most commas. If none match,
        // returner_text is returned unchanged.
        string[] files = Directory.GetFiles(path, "*.txt");

        int max_idx = 0;
        string max_f = string.Empty;

        foreach (string the_file in files)
        {
            string filename = Path.GetFileNameWithoutExtension(the_file);
            // Example: for car with car,.txt and car,,,.txt present, the result is car,,, with
            // three commas.
            if (filename.Contains(returner_text + ","))
            {
                int count = 0;
                foreach (char c in filename)
                {
                    if (c == ',')
                    {
                        count++;
                    }
                }

                // Strict greater-than keeps the first file found when several have the same comma
                // count.
                if (count > max_idx)
                {
                    max_f = filename;
                    max_idx = count;
                }

            }
        }

        if (max_f != string.Empty)
        {
            returner_text = max_f;
        }

        return returner_text;
    }

    //progress ui shower

    //must be SetProgress manually in steps or when ready
    public void InitializeProgressBar(string doing_str)
    {
        // Opens the bar at 0 with the given caption. Callers must push progress through
        // SetProgress and close it with EndProgressBar.
        menu_camera.Find("CenterAnchor/ProgressBarPanel").SendMessage("Play", false);
        menu_camera.Find("CenterAnchor/ProgressBarPanel/Progress Bar").GetComponent<UISlider>().sliderValue = 0;
        menu_camera.Find("CenterAnchor/ProgressBarPanel/Label").GetComponent<UILabel>().text = doing_str;
    }

    public void SetProgress(float fac)
    {
        // fac is written straight to the slider, so 0.5 shows the bar half filled.
        menu_camera.Find("CenterAnchor/ProgressBarPanel/Progress Bar").GetComponent<UISlider>().sliderValue = fac;
    }

    public void EndProgressBar()
    {
        // The slider is also set to 1, so the bar opens full next time unless
        // InitializeProgressBar resets it.
        menu_camera.Find("CenterAnchor/ProgressBarPanel").SendMessage("Play", true);
        menu_camera.Find("CenterAnchor/ProgressBarPanel/Progress Bar").GetComponent<UISlider>().sliderValue = 1;
    }

    public void PlayLocalSound(AudioClip clip)
    {
        // Needs an AudioSource on this object, since the clip is played through its audio
        // component.
        audio.PlayOneShot(clip);
    }

    /// <summary>
    /// Hiding records the activeSelf of the vehicle root and every descendant, then deactivates
    /// each of them. Showing activates the whole tree and replays the record, so objects that were
    /// off before hiding stay off.
    /// </summary>
    public void SetActiveRecursivelyVehicle(bool state)
    {
        if (state == false)
        {
            // Skipped when the vehicle tree is already inactive, so hiding twice does not
            // overwrite the record with all-false states.
            if (!vehicle_creator_transform.gameObject.activeInHierarchy)
                return;

            // The root is inserted first, followed by its descendants in depth-first order; both
            // lists are rebuilt from scratch.
            List<Transform> save_actives = GetAllinTransform(vehicle_creator_transform);
            save_actives.Insert(0, vehicle_creator_transform);
            vehicle_active_restore_list.Clear();
            vehicle_active_restore_list_transform.Clear();

            foreach (Transform t in save_actives)
            {
                vehicle_active_restore_list.Add(t.gameObject.activeSelf);
                vehicle_active_restore_list_transform.Add(t);
                t.gameObject.SetActive(false);
            }
        }
        else
        {
            // With no record, showing does nothing at all, not even activating the root.
            if (vehicle_active_restore_list.Count == 0)
                return;

            
            // The whole tree is switched on first, then the loop below restores each recorded
            // flag. The record is kept, so a later show replays the same states.
            SetActiveRecursively(vehicle_creator_transform.gameObject, true);

            int i = 0;
            foreach (Transform t1 in vehicle_active_restore_list_transform)
            {
                t1.gameObject.SetActive(vehicle_active_restore_list[i]);
                i++;
            }
        }
    }

    /// <summary>
    /// Depth-first listing of every descendant, each before its own children, not including trans
    /// itself. A root holding A (with child A1) and B gives A, A1, B.
    /// </summary>
    public List<Transform> GetAllinTransform(Transform trans)
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform p in trans)
        {
            list.Add(p);
            foreach (Transform t in GetAllinTransform(p))
            {
                list.Add(t);
            }
        }
        return list;
    }

    /// <summary>
    /// Identical behaviour to SetActiveRecursivelyVehicle, sharing the same restore lists, so
    /// either method can restore what the other recorded.
    /// </summary>
    public void SetParentRecursivelyVehicle(bool state)
    {
        if (state == false)
        {
            if (!vehicle_creator_transform.gameObject.activeInHierarchy)
                return;

            List<Transform> save_actives = GetAllinTransform(vehicle_creator_transform);
            save_actives.Insert(0, vehicle_creator_transform);
            vehicle_active_restore_list.Clear();
            vehicle_active_restore_list_transform.Clear();

            foreach (Transform t in save_actives)
            {
                vehicle_active_restore_list.Add(t.gameObject.activeSelf);
                vehicle_active_restore_list_transform.Add(t);
                t.gameObject.SetActive(false);
            }
        }
        else
        {
            if (vehicle_active_restore_list.Count == 0)
                return;

            SetActiveRecursively(vehicle_creator_transform.gameObject, true);

            int i = 0;
            foreach (Transform t1 in vehicle_active_restore_list_transform)
            {
                t1.gameObject.SetActive(vehicle_active_restore_list[i]);
                i++;
            }
        }
    }

    public void DestroyInArray(Transform[] parts)
    {
        foreach (Transform i in parts)
        {
            // Destroy takes effect at the end of the frame, so the destroyed objects are still
            // present for the rest of the current frame.
            Destroy(i.gameObject);
        }
    }

    /// <summary>
    /// Instantiates the template under par with a zero local position and rotation and a scale of
    /// one, so the grid alone decides where it sits.
    /// </summary>
    Transform SpawnWidget(Transform wid, Transform par)
    {
        Transform trans = Instantiate(wid) as Transform;
        trans.parent = par;
        trans.localPosition = Vector3.zero;
        trans.localEulerAngles = Vector3.zero;
        trans.localScale = Vector3.one;

        //fix buttons
        foreach (UIButtonMessage but in trans.GetComponentsInChildren<UIButtonMessage>())
        {
            // Every UIButtonMessage in the new widget sends to this object, which is how the
            // widget's buttons reach the handlers here that take the clicked GameObject.
            but.target = gameObject;
        }

        return trans;
    }

    //random error making
    IEnumerator SuddenError()
    {
        yield return new WaitForSeconds(120);

        if ((int)(Random.value * 5) == 1)
        {
            Debug.Log("Error: f6");
            Application.Quit();
        }
        else
        {
            StartCoroutine(SuddenError());
        }
    }

    /// <summary>
    /// Sets the active flag of obj and of each descendant. SetActive on the root alone would leave
    /// the children's own flags unchanged.
    /// </summary>
    void SetActiveRecursively(GameObject obj, bool bl)
    {
        obj.SetActive(bl);
        foreach (Transform t in obj.transform)
        {
            SetActiveRecursively(t.gameObject, bl);
        }
    }
}

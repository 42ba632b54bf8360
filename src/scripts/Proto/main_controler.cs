/*
 * Drives the vehicle workshop editor: it loads a baked vehicle file into rigidbodies, colliders,
 * components and joints under main_container, then lets the user select, configure and link those
 * components and writes the changes back to disk. Mouse input in Update and HandleHoverMaterials
 * fills selected_hovers. RefreshSettingsPanel groups the selected components into
 * component_selections and spawns one settings widget per value. Each widget carries its group
 * index, which ApplySetting, InitiateLinking, LinkComponent and ControleSeat use to reach back
 * into that list. Edits only raise changed_someting; the next Update then saves the loadout file.
 * Baking (ApplyLoadouts then SaveVehicleFinal) rewrites the component blocks inside the vehicle
 * file.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;

public class main_controler : MonoBehaviour {

    /// <summary>
    /// Parent of every loaded body. Each body in turn parents its colliders and workshop
    /// components, so searches here walk two levels: body, then component.
    /// </summary>
    public Transform main_container;
    /// <summary>
    /// Reference frame for all stored positions. Offsets read from the vehicle file go through
    /// fixed_node.TransformPoint, and loops over main_container skip this node so it is never
    /// destroyed, hidden or scanned for components.
    /// </summary>
    public Transform fixed_node;

    public Transform settings_panel;
    public Transform widget_panel;
    public Transform menu_camera;
    public Transform chassis_controler;
    public Transform vehicle_controler;

    /// <summary>
    /// Prefab cloned onto every named component as its clickable selector. Its name plus "(Clone)"
    /// is how InitiateLinking and EndLinkingComponent find those clones again.
    /// </summary>
    public Transform component_selector;
    public Material component_selector_normal_mat;
    public Material component_selector_hover_mat;
    public Material component_selector_selected_mat;

    /// <summary>
    /// Spawned on valid link targets while linking; clicking one of these ends up in LinkComponent.
    /// </summary>
    public Transform link_selector;
    /// <summary>
    /// Spawned on targets that the group already links to, so they can be told apart from fresh
    /// targets.
    /// </summary>
    public Transform already_linked_selector;
    public Transform link_dot;

    public Transform empty_chassis;
    public Transform empty_gameObject;

    public Transform settings_string_input;
    public Transform settings_float_input;
    public Transform settings_int_input;
    public Transform settings_bool_input;
    public Transform settings_link_input;
    public Transform settings_singlelink_input;
    public Transform settings_button_input;
    public Transform settings_screen_input;
    public Transform settings_inputaxal_input;
    public Transform settings_input_input;
    public Transform settings_wheeltype_input;
    public Transform settings_cammode_input;
    public Transform settings_controle_input;

    public Transform spacerA;
    public Transform spacerB;
    public Transform labelA;

    public Transform main_bake_indicator;

    public AudioClip link_sound;
    public AudioClip reset_link_sound;
    public AudioClip select_sound;

    /// <summary>
    /// Selector transforms the user has selected, not the components themselves;
    /// RefreshSettingsPanel reads each one's parent to get the component.
    /// </summary>
    List<Transform> selected_hovers = new List<Transform>();
    /// <summary>
    /// Selector currently drawn with the hover material and not selected, so it can be reset when
    /// the cursor moves away.
    /// </summary>
    Transform pre_hover;
    /// <summary>
    /// Selector that was just deselected. It stays here until the cursor leaves it, so the hover
    /// material is not put straight back on after a deselect click.
    /// </summary>
    Transform pre_deselect;
    /// <summary>
    /// Groups of selected components that share an HBname and equal values, rebuilt by each
    /// RefreshSettingsPanel. Widgets store an index into this list, so any rebuild makes older
    /// indices stale.
    /// </summary>
    List<workshop_component_selection> component_selections = new List<workshop_component_selection>();
    List<Transform> widgets = new List<Transform>();
    string asset_vehicle_url = string.Empty;
    string asset_loadout_url = string.Empty;

    /// <summary>
    /// These fields remember the InitiateLinking call that is in progress, so Update can hand the
    /// same group, variable and source to LinkComponent or CancelLinkingComponent on the next
    /// click.
    /// </summary>
    int link_component_index = 0;
    Transform link_from;
    string link_var_id = string.Empty;
    List<Transform> linkers = new List<Transform>();
    List<Transform> link_dots = new List<Transform>();
    bool link_multiple = false;
    /// <summary>
    /// Set once a multi-link click has appended a link. CancelLinkingComponent then just closes
    /// linking and does not reset the value to "-".
    /// </summary>
    bool link_added_a_link = false;
    bool linking = false;
    /// <summary>
    /// True while bodies are simulated; linking and baking are refused until TogglePhysics turns it
    /// off again.
    /// </summary>
    bool phy_on = false;
    bool cam_locked = false;

    /// <summary>
    /// One entry per body, in file order. Collider, component and joint records refer to bodies by
    /// their index in this list, and TogglePhysics uses the stored offsets to put bodies back.
    /// </summary>
    List<Bodie> bodie_list = new List<Bodie>();

    workshop_controler workshop_scr;
    Transform pers;

    /// <summary>
    /// Deferred-save flag. Any edit sets it, and HandleSaveIndicators on the next frame refreshes
    /// the panel, saves the loadout and clears it.
    /// </summary>
    bool changed_someting = false;
    bool is_baking = false;
    /// <summary>
    /// True when loadout changes exist that have not yet been baked into the vehicle file;
    /// SaveVehicleFinal clears it.
    /// </summary>
    public bool forgot_to_bake = true;

    eInput input;

    // Use this for initialization
    void Start () {
        // Requires an object tagged "persistant" that carries eInput and persistant components.
        // The current vehicle name decides both the folder and the file name used below.
        pers = GameObject.FindGameObjectWithTag("persistant").transform;
        input = pers.GetComponent<eInput>();

        // The vehicle file lives at <persistentDataPath>/<name>/Vehicles/<name>.txt and the
        // loadout at <persistentDataPath>/<name>/Loadouts/loadout.txt.
        asset_vehicle_url = Application.persistentDataPath+"/" + pers.GetComponent<persistant>().current_vehiclename + "/Vehicles/";
        asset_loadout_url = Application.persistentDataPath + "/" + pers.GetComponent<persistant>().current_vehiclename + "/Loadouts/";

        workshop_scr = Camera.main.GetComponent<workshop_controler>();
    }

    /// <summary>
    /// Unity calls OnEnable before Start on the first activation, so RefreshVehicle waits one frame
    /// before it touches workshop_scr and pers, which Start assigns.
    /// </summary>
    void OnEnable()
    {
        StartCoroutine(RefreshVehicle());

        // Re-applies the lock state each time the panel opens, because OnDisable hands camera
        // control back while locked.
        if (cam_locked) Camera.main.GetComponent<free_cam_controler>().DisableControle();
        else Camera.main.GetComponent<free_cam_controler>().EnableControle();
    }

    void OnDisable()
    {
        if (cam_locked) Camera.main.GetComponent<free_cam_controler>().EnableControle();
    }

    /// <summary>
    /// Runs only when the workshop says the vehicle changed. It drops the selection, reloads the
    /// vehicle if its file exists, and leaves physics and linking turned off. The change flag is
    /// cleared afterwards, so a second enable without a new change does nothing.
    /// </summary>
    public IEnumerator RefreshVehicle()
    {
            // Waits a frame so Start has run before the first use (see OnEnable).
            yield return new WaitForEndOfFrame();
            if (workshop_scr.GetVehicleIsChanged())
            {
                selected_hovers.Clear();
                StartCoroutine(RefreshSettingsPanel());

                if (File.Exists(asset_vehicle_url + pers.GetComponent<persistant>().current_vehiclename + ".txt"))
                {
                    StartCoroutine(LoadVehicleFinal(pers.GetComponent<persistant>().current_vehiclename));
                    // The bake indicator is played only on later vehicle changes, not on the very
                    // first load.
                    if (workshop_scr.GetVehicleIsChangedNotFirst())
                        main_bake_indicator.SendMessage("Play", false);
                }
                workshop_scr.SetVehicleIsChanged(false);

                // The reload puts every body back to kinematic, so the flag is set to match
                // without going through TogglePhysics.
                phy_on = false;

                //DELETE ALL LINKING STUFF
                if (linking)
                {
                    // LoadVehicleFinal's ClearAll destroys the old bodies anyway; these selectors
                    // are destroyed here so the list and the linking flags do not outlive them.
                    foreach (Transform ll in linkers)
                    {
                        GameObject.Destroy(ll.gameObject);
                    }
                    linkers.Clear();

                    link_added_a_link = false;
                    linking = false;
                }
            }
    }

    /// <summary>
    /// Hover and save handling run every frame, but clicks are only handled while the mouse is over
    /// the 3D view.
    /// </summary>
    void Update()
    {
        HandleHoverMaterials();
        HandleSaveIndicators();

        if (!workshop_scr.MouseIngame()) return;

        // Acts on button release. The modifiers decide the mode: Deselect held removes the
        // selector, Add held adds it, and neither replaces the whole selection with it.
        if (input.GetButtonUp(Bindings.Select))
        {
            Transform curComponentSelector = workshop_scr.GetHoverComponentSelector();
            Transform curLinkSelector = workshop_scr.GetHoverLinkSelector();
            
            if (curComponentSelector != null)
            {
                if (input.GetButton(Bindings.Deselect))
                {
                    if (selected_hovers.Contains(curComponentSelector))
                    {
                        curComponentSelector.renderer.material = component_selector_normal_mat;
                        // Recording pre_deselect stops HandleHoverMaterials from putting the hover
                        // material back on this selector while the cursor is still over it.
                        selected_hovers.RemoveAt(selected_hovers.IndexOf(curComponentSelector));
                        pre_deselect = curComponentSelector;
                        StartCoroutine(RefreshSettingsPanel());
                    }
                }
                else if (input.GetButton(Bindings.Add))
                {
                    if (!selected_hovers.Contains(curComponentSelector))
                    {
                        selected_hovers.Add(curComponentSelector);
                        curComponentSelector.renderer.material = component_selector_selected_mat;
                        StartCoroutine(RefreshSettingsPanel());
                        workshop_scr.PlayLocalSound(select_sound);
                    }
                }
                else
                {
                    foreach (Transform tl in selected_hovers)
                        if (tl != null) tl.renderer.material = component_selector_normal_mat;
                    selected_hovers.Clear();
                    selected_hovers.Add(curComponentSelector);
                    curComponentSelector.renderer.material = component_selector_selected_mat;
                    StartCoroutine(RefreshSettingsPanel());
                    workshop_scr.PlayLocalSound(select_sound);
                }
            }
            else if (!linking)
            {
                foreach (Transform tl in selected_hovers)
                    if (tl != null) tl.renderer.material = component_selector_normal_mat;
                selected_hovers.Clear();
                StartCoroutine(RefreshSettingsPanel());
            }

            // While linking, a click on a link selector links it and a click anywhere else
            // cancels. This runs after the selection code above, so one click can change the
            // selection and end linking.
            if (linking)
            {
                if (curLinkSelector != null)
                {
                    LinkComponent(link_from, link_component_index, link_var_id, curLinkSelector);
                }
                else
                {
                    CancelLinkingComponent(link_from, link_component_index, link_var_id, curLinkSelector);
                }
            }
        }
    }

    /// <summary>
    /// Keeps at most one unselected selector showing the hover material. Selected selectors are
    /// never changed here, so their selected material survives hovering.
    /// </summary>
    void HandleHoverMaterials()
    {
        if (!workshop_scr.MouseIngame())
        {
            if (pre_hover != null && !selected_hovers.Contains(pre_hover))
            {
                pre_hover.renderer.material = component_selector_normal_mat;
                pre_hover = null;
            }
        }
        else
        {
            Transform hovs = workshop_scr.GetHoverComponentSelector();

            //this enables to select agian after a deselection
            if (hovs != pre_deselect)
            {
                pre_deselect = null;
            }

            if (hovs == null)
            {
                if (pre_hover != null && !selected_hovers.Contains(pre_hover))
                    pre_hover.renderer.material = component_selector_normal_mat;
                pre_hover = null;
            }
            else if (hovs != null && hovs != pre_hover && !selected_hovers.Contains(hovs))
            {
                if (pre_hover != null && !selected_hovers.Contains(pre_hover))
                    pre_hover.renderer.material = component_selector_normal_mat;

                if(hovs != pre_deselect)
                {
                    hovs.renderer.material = component_selector_hover_mat;
                    pre_hover = hovs;
                }
            }
        }
    }

    /// <summary>
    /// Makes edits visible and saved one frame later: it rebuilds the panel, plays the bake
    /// indicator, turns seat control off on every body and writes the loadout. It does not bake;
    /// forgot_to_bake records that the vehicle file is now behind.
    /// </summary>
    void HandleSaveIndicators()
    {
        if (changed_someting)
        {
            StartCoroutine(RefreshSettingsPanel());

            main_bake_indicator.SendMessage("Play", false);
            foreach (Transform te in main_container)
                te.BroadcastMessage("ControleSeatWorkshop", false, SendMessageOptions.DontRequireReceiver);
            SaveLoadout();
            changed_someting = false;
            forgot_to_bake = true;
        }
    }

    /// <summary>
    /// Rebuilds the settings panel from selected_hovers. It first destroys the old widgets and link
    /// dots, then groups the selected components, then spawns a title and one widget per editable
    /// value for each group, and finally hands the ordered list to box_spacer for layout.
    /// </summary>
    IEnumerator RefreshSettingsPanel()
    {
        foreach (Transform widget in widgets)
            if (widget != null) Destroy(widget.gameObject);
        widgets.Clear();

        foreach (Transform tld in link_dots)
            if (tld != null) Destroy(tld.gameObject);
        link_dots.Clear();

        yield return new WaitForEndOfFrame(); //give the last coroutine lates a change to finish

        List<Transform> selected_components = new List<Transform>();
        // Selectors are children of their component, so the parent is the workshop_component
        // holder.
        foreach (Transform sel in selected_hovers)
            selected_components.Add(sel.parent);

        component_selections.Clear();
        foreach (Transform comp in selected_components)
        {
            // Components with an empty HBname are left out of the panel.
            if (comp.GetComponent<workshop_component>().GetValue("HBname") != string.Empty)
            {
                string cur_name = comp.GetComponent<workshop_component>().GetValue("HBname");
                bool identical = false;
                workshop_component_selection matched = null;
                // A component joins an existing group only if the group's first member has the
                // same HBname and equal vals at every index whose id is not "ID". Bool values are
                // compared after parsing, so "True" and "true" count as equal. Example: two wheels
                // that differ only in ID share one group and one widget set; edits then go to
                // both.
                foreach (workshop_component_selection sel in component_selections)
                {
                    if (cur_name == sel.components[0].GetComponent<workshop_component>().GetValue("HBname"))
                    {
                        identical = true;
                        // The values entries read as "<type> <id>", and vals holds the matching
                        // value at the same index. The loop runs over this component's count and
                        // indexes the group's first member in step with it.
                        for (int ii = 0; ii < comp.GetComponent<workshop_component>().vals.Length; ii++)
                        {
                            if (comp.GetComponent<workshop_component>().values[ii].Split(' ')[1] != "ID")
                            {
                                if (comp.GetComponent<workshop_component>().values[ii].Split(' ')[0] == "bool")
                                {
                                    if (bool.Parse(sel.components[0].GetComponent<workshop_component>().vals[ii]) != bool.Parse(comp.GetComponent<workshop_component>().vals[ii]))
                                    {
                                        identical = false;
                                        break;
                                    }
                                }
                                else
                                {
                                    if (sel.components[0].GetComponent<workshop_component>().vals[ii] != comp.GetComponent<workshop_component>().vals[ii])
                                    {
                                        identical = false;
                                        break;
                                    }
                                }
                            }
                        }
                        if (identical) { matched = sel; break; }
                    }
                }
                if (identical)
                {
                    matched.components.Add(comp);
                }
                else
                {
                    workshop_component_selection new_sel = new workshop_component_selection();
                    new_sel.components.Add(comp);
                    component_selections.Add(new_sel);
                }
            }
        }
        

        // The item order given to box_spacer is the vertical layout: one spacerB at the top, then
        // per group a title, each widget followed by spacerB, and spacerA after the group.
        box_spacer bs_scr = settings_panel.GetComponent<box_spacer>();

        List<Transform> box_spacer_item_list = new List<Transform>();
        box_spacer_item_list.Add(spacerB);

        // Index of the current group in component_selections; every widget of that group stores
        // it.
        int sc_i = 0;
        foreach (workshop_component_selection setting in component_selections)
        {
            //1st title
            workshop_component c_scr = setting.components[0].GetComponent<workshop_component>();
            Transform new_label = Instantiate(labelA, Vector3.zero, Quaternion.identity) as Transform;
            // A TextAsset at Resources/DpartsInfo/<HBname>_info turns on the title's info button.
            // Without one, the button is removed.
            TextAsset dpart_info = Resources.Load("DpartsInfo/" + c_scr.GetValue("HBname") + "_info") as TextAsset;
            if (dpart_info)
            {
                new_label.Find("InfoButton").GetComponent<info_holder>().info = dpart_info;
                new_label.Find("InfoButton").GetComponent<UIButtonMessage>().target = gameObject;
            }
            else
            {
                GameObject.Destroy(new_label.Find("InfoButton").gameObject);
            }
            new_label.Find("Label").GetComponent<UILabel>().text = c_scr.GetValue("HBname");
            new_label.parent = settings_panel;
            new_label.localPosition = new Vector3(-200f, -30f, 0f);
            new_label.localEulerAngles = Vector3.zero;
            new_label.localScale = Vector3.one;
            box_spacer_item_list.Add(new_label);
            widgets.Add(new_label);

            //other entities are etc
            for (int i = 0; i < c_scr.values.Length; i++)
            {
                string[] type_id_val = c_scr.values[i].Split(' ');
                // ID, filename and HBname are identity values and never get an editable widget.
                if (type_id_val[1] != "ID" && type_id_val[1] != "filename" && type_id_val[1] != "HBname")
                {
                    Transform new_widget = null;
                    // The type word before the space picks the widget prefab. The label shows only
                    // the part of the id before the first '-'; for example
                    // "consumers-motor-autocontrole-user" shows "consumers". Any type not listed
                    // here leaves new_widget null, so no widget is made.
                    switch (type_id_val[0])
                    {
                        case "string":
                            new_widget = Instantiate(settings_string_input, Vector3.zero, Quaternion.identity) as Transform;
                            new_widget.GetComponent<UIInput>().text = c_scr.vals[i];
                            new_widget.Find("Label_var").GetComponent<UILabel>().text = type_id_val[1].Split('-')[0];
                            break;
                        case "float":
                            new_widget = Instantiate(settings_float_input, Vector3.zero, Quaternion.identity) as Transform;
                            new_widget.GetComponent<UIInput>().text = c_scr.vals[i];
                            new_widget.Find("Label_var").GetComponent<UILabel>().text = type_id_val[1].Split('-')[0];
                            break;
                        case "int":
                            new_widget = Instantiate(settings_int_input, Vector3.zero, Quaternion.identity) as Transform;
                            new_widget.GetComponent<UIInput>().text = c_scr.vals[i];
                            new_widget.Find("Label_var").GetComponent<UILabel>().text = type_id_val[1].Split('-')[0];
                            break;
                        case "bool":
                            new_widget = Instantiate(settings_bool_input, Vector3.zero, Quaternion.identity) as Transform;
                            new_widget.Find("Label_var").GetComponent<UILabel>().text = type_id_val[1].Split('-')[0];
                            new_widget.GetComponent<UICheckbox>().isChecked = bool.Parse(c_scr.vals[i]);
                            break;
                        case "link":
                            new_widget = Instantiate(settings_link_input, Vector3.zero, Quaternion.identity) as Transform;
                            new_widget.Find("Label").GetComponent<UILabel>().text = c_scr.vals[i];
                            new_widget.Find("Label_var").GetComponent<UILabel>().text = type_id_val[1].Split('-')[0];
                            // A link value is a '-'-joined list of target IDs; each piece that
                            // matches a component gets a dot from every member of the group.
                            List<Transform> l_dots = CreateLinkDots(setting.components, c_scr.vals[i].Split('-'), type_id_val[1]);
                            if (l_dots.Count > 0)
                                link_dots.AddRange(l_dots);
                            break;
                        case "singlelink":
                            new_widget = Instantiate(settings_singlelink_input, Vector3.zero, Quaternion.identity) as Transform;
                            new_widget.Find("Label").GetComponent<UILabel>().text = c_scr.vals[i];
                            new_widget.Find("Label_var").GetComponent<UILabel>().text = type_id_val[1].Split('-')[0];
                            List<Transform> l_dots2 = CreateLinkDots(setting.components, c_scr.vals[i].Split('-'), type_id_val[1]);
                            if (l_dots2.Count > 0)
                                link_dots.AddRange(l_dots2);
                            break;
                        case "button":
                            new_widget = Instantiate(settings_button_input, Vector3.zero, Quaternion.identity) as Transform;
                            new_widget.Find("Label").GetComponent<UILabel>().text = type_id_val[1].Split('-')[0];
                            break;
                        case "drawlink":
                            new_widget = Instantiate(settings_link_input, Vector3.zero, Quaternion.identity) as Transform;
                            new_widget.Find("Label").GetComponent<UILabel>().text = c_scr.vals[i];
                            new_widget.Find("Label_var").GetComponent<UILabel>().text = type_id_val[1].Split('-')[0];
                            List<Transform> l_dots3 = CreateLinkDots(setting.components, c_scr.vals[i].Split('-'), type_id_val[1]);
                            if (l_dots3.Count > 0)
                                link_dots.AddRange(l_dots3);
                            break;
                        case "drawscreen":
                            new_widget = Instantiate(settings_screen_input, Vector3.zero, Quaternion.identity) as Transform;
                            new_widget.Find("Label").GetComponent<UILabel>().text = type_id_val[1].Split('-')[0];
                            break;
                        case "inputaxal":
                            new_widget = Instantiate(settings_inputaxal_input, Vector3.zero, Quaternion.identity) as Transform;
                            new_widget.Find("Label_var").GetComponent<UILabel>().text = type_id_val[1].Split('-')[0];
                            new_widget.GetComponentInChildren<advanced_popup>().SetSelection(c_scr.vals[i],0);
                            break;
                        case "input":
                            new_widget = Instantiate(settings_input_input, Vector3.zero, Quaternion.identity) as Transform;
                            new_widget.Find("Label_var").GetComponent<UILabel>().text = type_id_val[1].Split('-')[0];
                            new_widget.GetComponentInChildren<advanced_popup>().SetSelection(c_scr.vals[i],0);
                            break;
                        case "wheeltype":
                            new_widget = Instantiate(settings_wheeltype_input, Vector3.zero, Quaternion.identity) as Transform;
                            new_widget.Find("Label_var").GetComponent<UILabel>().text = type_id_val[1].Split('-')[0];
                            new_widget.GetComponentInChildren<advanced_popup>().SetSelection(c_scr.vals[i], 0);
                            break;
                        case "cammode":
                            new_widget = Instantiate(settings_cammode_input, Vector3.zero, Quaternion.identity) as Transform;
                            new_widget.Find("Label_var").GetComponent<UILabel>().text = type_id_val[1].Split('-')[0];
                            new_widget.GetComponentInChildren<advanced_popup>().SetSelection(c_scr.vals[i], 0);
                            break;
                        case "controle":
                            new_widget = Instantiate(settings_controle_input, Vector3.zero, Quaternion.identity) as Transform;
                            new_widget.Find("Label").GetComponent<UILabel>().text = type_id_val[1].Split('-')[0];
                            break;
                    }
                    if (new_widget != null)
                    {
                        // The setting_applyer calls back into this controller with the group index
                        // and the full id, which ApplySetting and the linking methods use to read
                        // and write the value.
                        setting_applyer sa_scr = new_widget.GetComponent<setting_applyer>();
                        
                        sa_scr.main_controler = transform;
                        sa_scr.component_selection_index = sc_i;
                        sa_scr.var_id = type_id_val[1];
                        
                        new_widget.parent = settings_panel;
                        new_widget.localPosition = new Vector3(-200f, -30f, 0f);
                        new_widget.localEulerAngles = Vector3.zero;
                        new_widget.localScale = Vector3.one;

                        widgets.Add(new_widget);
                        box_spacer_item_list.Add(new_widget);
                        box_spacer_item_list.Add(spacerB);
                    }
                }
            }
            box_spacer_item_list.Add(spacerA);
            sc_i++;
        }

        bs_scr.items = box_spacer_item_list.ToArray();
        bs_scr.Refresh();
    }

    /// <summary>
    /// Makes one dot for every (target ID, source component) pair. Each dot sits on the first
    /// component under main_container whose ID equals the piece, faces the source, and gets a line
    /// whose length and texture tiling scale with the distance. Pieces with no matching component,
    /// such as the empty piece before a leading '-', make no dot.
    /// </summary>
    List<Transform> CreateLinkDots(List<Transform> from_component_transforms, string[] ids, string type)
    {
        List<Transform> new_link_dots = new List<Transform>();
        foreach (string id in ids)
        {
            foreach (Transform from in from_component_transforms)
            {
                // The dot is created before the search; if no component matches it stays
                // unparented and is destroyed below.
                Transform new_link_dot = Instantiate(link_dot) as Transform;
                foreach (workshop_component wc in main_container.GetComponentsInChildren<workshop_component>())
                {
                    if (wc.GetValue("ID") == id)
                    {
                        new_link_dot.parent = wc.transform;
                        new_link_dot.localPosition = Vector3.zero;
                        // LookRotation points the dot's local z axis from the target toward the
                        // source, which is the axis the line's end point is set on.
                        new_link_dot.rotation = Quaternion.LookRotation(from.position - wc.transform.position);
                        
                        LineRenderer ins_line = new_link_dot.Find("line").GetComponent<LineRenderer>();
                        ins_line.SetPosition(0, new Vector3(0, 0, Vector3.Distance(from.position, wc.transform.position) * 2));
                        
                        

                        // The full variable id picks the line material; any id not listed keeps
                        // the prefab's material.
                        switch (type)
                        {
                            case "input_controler-seat_cam":
                                new_link_dot.SendMessage("SetLineMaterial", new_link_dot.GetComponent<link_dot_controler>().input_controler_mat);
                                break;
                            case "consumers-motor-autocontrole-user":
                                new_link_dot.SendMessage("SetLineMaterial", new_link_dot.GetComponent<link_dot_controler>().power_mat);
                                break;
                            case "consumers-engine-jetengine-thruster":
                                new_link_dot.SendMessage("SetLineMaterial", new_link_dot.GetComponent<link_dot_controler>().fuel_mat);
                                break;
                            case "consumers-autocontrole":
                                new_link_dot.SendMessage("SetLineMaterial", new_link_dot.GetComponent<link_dot_controler>().pressure_mat);
                                break;
                        }

                        // Tiling is distance × 16 along the line, so the texture keeps one
                        // density. For example, 1.5 units apart gives 24 repeats.
                        new_link_dot.Find("line").GetComponent<LineRenderer>().material.mainTextureScale =
                            new Vector2(Vector3.Distance(from.position, wc.transform.position) * 2 * 2 * 2 * 2, 1);

                        break;
                    }
                }

                if (new_link_dot.parent == null)
                    Destroy(new_link_dot.gameObject);
                else
                    new_link_dots.Add(new_link_dot);
            }
        }
        return new_link_dots;
    }

    /// <summary>
    /// Copies one widget's value into every component of group index. The widget kind is found by
    /// its component, in this order: checkbox, text input, slider, custom popup, popup list.
    /// ApplyComponent is then sent to each member whether or not anything changed.
    /// </summary>
    public void ApplySetting(Transform from_input, int index, string var_id)
    {
        foreach (Transform to_app in component_selections[index].components)
        {
            if (from_input.GetComponent<UICheckbox>() != null)
            {
                if (to_app.GetComponent<workshop_component>().GetValue(var_id) != from_input.GetComponent<UICheckbox>().isChecked.ToString())
                {
                    to_app.GetComponent<workshop_component>().SetValue(var_id, from_input.GetComponent<UICheckbox>().isChecked.ToString());
                    changed_someting = true;
                }
            }
            else if (from_input.GetComponent<UIInput>() != null)
            {
                // An emptied text field is filled back with the stored value instead of storing an
                // empty string.
                if (from_input.GetComponent<UIInput>().text == string.Empty)
                {
                    from_input.GetComponent<UIInput>().text = to_app.GetComponent<workshop_component>().GetValue(var_id);
                }
                else if (to_app.GetComponent<workshop_component>().GetValue(var_id) != from_input.GetComponent<UIInput>().text)
                {
                    to_app.GetComponent<workshop_component>().SetValue(var_id, from_input.GetComponent<UIInput>().text);
                    changed_someting = true;
                }
            }
            else if (from_input.GetComponent<UISlider>() != null)
            {
            }
            else if (from_input.GetComponentInChildren<advanced_popup>() != null)
            {
                advanced_popup pop_list = from_input.GetComponentInChildren<advanced_popup>();
                // Popups store the selection without folder or extension; for example
                // "parts/big_wheel.png" is stored as "big_wheel". These branches mark a change
                // even when the value is the same.
                to_app.GetComponent<workshop_component>().SetValue(var_id, Path.GetFileNameWithoutExtension(pop_list.selection));
                changed_someting = true;
            }
            else if (from_input.GetComponentInChildren<UIPopupList>() != null)
            {
                UIPopupList pop_list = from_input.GetComponentInChildren<UIPopupList>();
                to_app.GetComponent<workshop_component>().SetValue(var_id, Path.GetFileNameWithoutExtension(pop_list.selection));
                changed_someting = true;
            }
            to_app.SendMessage("ApplyComponent");
        }
    }

    /// <summary>
    /// Applies the group's first component once before the widget layout panel is shown.
    /// </summary>
    public void InitiateLayouting(int index, string var_id)
    {
        component_selections[index].components[0].SendMessage("ApplyComponent");
        
        widget_panel.SendMessage("Play", false);
    }

    public void EndLayouting()
    {
        widget_panel.SendMessage("Play", true);
    }

    /// <summary>
    /// Writes each layout widget back into its target component as
    /// "name*attachPoint*x*y*scaleX*scaleY", where the attach point is the widget's grandparent.
    /// For example "speedo*left*12.5*-3*1*1". The value is stored with type "drawdata" under the
    /// widget's variable id.
    /// </summary>
    public void ApplyLayoutSettings()
    {
        widget_controler w_scr = widget_panel.GetComponent<widget_controler>();
        List<Transform> widg = w_scr.widgets;
        foreach(Transform w in widg)
        {
            Transform parent_comp = w.GetComponent<ind_widget>().GetWidgetTarget();
            string parent_comp_varid = w.GetComponent<ind_widget>().GetWidgetTargetVarId();

            string the_val = string.Empty;

            string self_name = w.gameObject.name;
            string attach_point_name = w.parent.parent.gameObject.name;
            Vector3 local_pos = w.localPosition;
            Vector3 local_scale = w.localScale;

            string pos_x_str = local_pos.x.ToString();
            string pos_y_str = local_pos.y.ToString();

            string scl_x_str = local_scale.x.ToString();
            string scl_y_str = local_scale.y.ToString();

            the_val = self_name + "*" + attach_point_name + "*" + pos_x_str + "*" + pos_y_str + "*" + scl_x_str + "*" + scl_y_str;

            parent_comp.GetComponent<workshop_component>().SetValueWithType("drawdata", parent_comp_varid, the_val);
        }

        widget_panel.Find("BuildButton/Background").SendMessage("Play", true);

        changed_someting = true;
    }

    /// <summary>
    /// Enters link mode for group index. Component selectors on every body are hidden, and a link
    /// selector is placed on each object whose tag appears in the variable id after its first '-'.
    /// Targets the group already references get the already_linked_selector prefab instead. The
    /// arguments are kept so Update can finish or cancel on the next click.
    /// </summary>
    public void InitiateLinking(Transform l_from, int index, string var_id, bool can_link_multiple)
    {
        if(phy_on)
        {
            workshop_scr.ShowError("Exit physics mode before linking.");
            return;
        }

        foreach (Transform tld in link_dots)
            Destroy(tld.gameObject);
        link_dots.Clear();

        // Example: "consumers-motor-autocontrole-user" is searched with the tags motor,
        // autocontrole and user; piece 0 is only the label.
        string[] ids = var_id.Split('-');
        foreach(Transform t in main_container)
        {
            if(t != fixed_node)
            {
                foreach(Transform tl in t)
                {
                    // Unity names instances "<prefab>(Clone)", which is how the selector clone
                    // under each component is found.
                    Transform link_object = tl.Find(component_selector.gameObject.name + "(Clone)");
                    if(link_object != null)
                    {
                        SetActiveRecursively(link_object.gameObject, false);
                    }
                }
            }
        }

        foreach (Transform tl in linkers)
            if (tl != null) Destroy(tl.gameObject);
        linkers.Clear();

        List<GameObject> link_targets = new List<GameObject>();
        List<GameObject> already_linked_targets = new List<GameObject>();

        for (int j = 1; j < ids.Length; j++)
        {
            GameObject[] cur_go_a = GameObject.FindGameObjectsWithTag(ids[j]);
            foreach (GameObject cur_go in cur_go_a)
            {
                // Only tagged objects whose parent holds a workshop_component are targets.
                // LinkComponent depends on this, because it walks link selector → tagged object →
                // component.
                if (cur_go.transform.parent.GetComponent<workshop_component>() != null)
                {
                    workshop_component ws_c = cur_go.transform.parent.GetComponent<workshop_component>();
                    string cur_id = ws_c.GetValue("ID");
                    bool aa = false;
                    foreach (Transform fs in component_selections[index].components)
                    {
                        // Already-linked is a substring test of the target's ID against the stored
                        // link string of each group member.
                        if (fs.GetComponent<workshop_component>().GetValue(var_id).Contains(cur_id))
                        {
                            aa = true;
                            break;
                        }
                    }

                    if (!aa)
                    {
                        link_targets.Add(cur_go);
                    }
                    else
                        already_linked_targets.Add(cur_go);
                }
            }
        }

        foreach (GameObject target_trans in link_targets)
        {
            Transform new_link_selector = Instantiate(link_selector, Vector3.zero, Quaternion.identity) as Transform;
            new_link_selector.parent = target_trans.transform;
            new_link_selector.localPosition = Vector3.zero;
            linkers.Add(new_link_selector);
        }

        foreach (GameObject target_trans in already_linked_targets)
        {
            Transform new_link_selector = Instantiate(already_linked_selector, Vector3.zero, Quaternion.identity) as Transform;
            new_link_selector.parent = target_trans.transform;
            new_link_selector.localPosition = Vector3.zero;
            linkers.Add(new_link_selector);
        }

        link_component_index = index;
        link_var_id = var_id;
        link_from = l_from;
        link_multiple = can_link_multiple;
        linking = true;
    }

    /// <summary>
    /// Leaves link mode: removes all link selectors and shows the component selectors again. The
    /// parameters are not read; they only match the signature of the other linking calls.
    /// </summary>
    public void EndLinkingComponent(Transform link_from, int index, string var_id, Transform link_obj)
    {
        foreach (Transform tl in linkers)
            Destroy(tl.gameObject);
        linkers.Clear();

        foreach (Transform t in main_container)
        {
            if (t != fixed_node)
            {
                foreach (Transform tl in t)
                {
                    Transform link_object = tl.Find(component_selector.gameObject.name + "(Clone)");
                    if (link_object != null)
                    {
                        SetActiveRecursively(link_object.gameObject, true);
                    }
                }
            }
        }

        link_added_a_link = false;
        linking = false;
    }

    /// <summary>
    /// Writes the clicked target's ID into every component of the group. With Add held on a
    /// multi-link variable the ID is appended, e.g. "-" → "" → "-12", then "-12-15", and linking
    /// restarts so the new target now shows as already linked. Otherwise the value is replaced by
    /// the single ID and linking ends.
    /// </summary>
    public void LinkComponent(Transform link_from, int index, string var_id, Transform link_obj)
    {
        string cur_id = link_obj.parent.parent.GetComponent<workshop_component>().GetValue("ID");
        foreach(Transform to in component_selections[index].components)
        {
            string to_val = to.GetComponent<workshop_component>().GetValue(var_id);
            // "-" is the stored form of "no link"; it is dropped so appending does not give
            // "--12".
            if (to_val == "-")
                to_val = string.Empty;
            if (input.GetButton(Bindings.Add) && link_multiple)
            {
                to.GetComponent<workshop_component>().SetValue(var_id, (to_val + "-" + cur_id));
                EndLinkingComponent(link_from, index, var_id, link_obj);
                InitiateLinking(link_from, index, var_id, link_multiple);

                link_added_a_link = true;
            }
            else
                to.GetComponent<workshop_component>().SetValue(var_id, cur_id);
        }
        // Every component re-applies, not only the group, because links change both ends.
        main_container.BroadcastMessage("ApplyComponent");
        
        if (!input.GetButton(Bindings.Add) || !link_multiple)
            EndLinkingComponent(link_from, index, var_id, link_obj);
        
        changed_someting = true;
        workshop_scr.PlayLocalSound(link_sound);
    }

    /// <summary>
    /// A click on no target while linking. In multi-link mode, after a link was added or while Add
    /// is held, linking just ends. Otherwise every group member's link is reset to "-".
    /// </summary>
    public void CancelLinkingComponent(Transform link_from, int index, string var_id, Transform link_obj)
    {
        if (link_multiple)
        {
            if (link_added_a_link || input.GetButton(Bindings.Add))
            {
                EndLinkingComponent(link_from, index, var_id, link_obj);
                return;
            }
        }
            string to_val = "-";
            foreach (Transform to in component_selections[index].components)
            {
                to.GetComponent<workshop_component>().SetValue(var_id, to_val);
            }
            main_container.BroadcastMessage("ApplyComponent");
            EndLinkingComponent(link_from, index, var_id, link_obj);

            changed_someting = true;
        workshop_scr.PlayLocalSound(reset_link_sound);
    }

    /// <summary>
    /// Turns seat control off on every body first, then toggles it on the group's first component
    /// only.
    /// </summary>
    public void ControleSeat(int index, string var_id)
    {
        foreach (Transform te in main_container)
            te.BroadcastMessage("ControleSeatWorkshop", false, SendMessageOptions.DontRequireReceiver);
        Transform to = component_selections[index].components[0];
        to.BroadcastMessage("ControleSeatWorkshopToggle", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// The offset is given in this object's local axes and turned into world space. Every child of
    /// main_container, fixed_node included, is moved by it, so the vehicle moves as one piece.
    /// </summary>
    public void MovePart(Vector3 direction)
    {
        direction = (transform.TransformDirection(direction));
        foreach(Transform t in main_container)
        {
            t.Translate(direction, Space.World);
        }
    }

    /// <summary>
    /// Switching physics on is refused while linking; switching off is always allowed. Off puts
    /// bodies back to kinematic and to their load-time pose relative to fixed_node, and restores
    /// gravity -10 and normal time scale. On uses gravity -20 and time scale 1.5.
    /// </summary>
    public void TogglePhysics(GameObject f)
    {
        if (!phy_on && linking)
        {
            return;
        }
        
        phy_on = !phy_on;
        if (phy_on)
        {
            foreach(Bodie b in bodie_list)
            {
                b.bodie.rigidbody.isKinematic = false;
            }
            Physics.gravity = new Vector3(0, -20, 0);
            Time.timeScale = 1.5f;
            f.transform.Find("BackgroundB").GetComponent<UISlicedSprite>().spriteName = ("phy_button_on");
        }
        else
        {
            foreach (Bodie b in bodie_list)
            {
                b.bodie.rigidbody.isKinematic = true;
                // Positions come back from the stored offsets and rotations from fixed_node plus
                // bodie_eulers, which LoadVehicleFinal sets to zero.
                b.bodie.position = fixed_node.TransformPoint(b.bodie_offset);
                b.bodie.eulerAngles = fixed_node.eulerAngles + b.bodie_eulers;
                
            }
            Physics.gravity = new Vector3(0, -10, 0);
            Time.timeScale = 1f;
            f.transform.Find("BackgroundB").GetComponent<UISlicedSprite>().spriteName = ("phy_button");
        }
    }

    public void ToggleCamLock(GameObject f)
    {
        cam_locked = !cam_locked;
        if (cam_locked)
        {
            f.transform.Find("BackgroundB").GetComponent<UISlicedSprite>().spriteName = ("cam_lock");
            Camera.main.GetComponent<free_cam_controler>().DisableControle();
        }
        else
        {
            f.transform.Find("BackgroundB").GetComponent<UISlicedSprite>().spriteName = ("cam_unlocked");
            Camera.main.GetComponent<free_cam_controler>().EnableControle();
        }
    }

    /// <summary>
    /// Bake entry point. It requires that no linking is active, physics is off, no bake is running
    /// and the vehicle file exists. It saves the loadout first and then starts the file rewrite.
    /// is_baking stays set until SaveVehicleFinal finishes.
    /// </summary>
    public void ApplyLoadouts()
    {
        //do not apply if not done linking
        if (linking)
        {
            workshop_scr.ShowError("Finish linking before baking");
            return;
        }
        //physics_on
        if (phy_on)
        {
            workshop_scr.ShowError("Exit physics mode before baking");
            return;
        }
        if (!is_baking && File.Exists(asset_vehicle_url + pers.GetComponent<persistant>().current_vehiclename + ".txt"))
        {
            SaveLoadout();
            StartCoroutine(SaveVehicleFinal(pers.GetComponent<persistant>().current_vehiclename));
            is_baking = true;
        }
        else
        {
            workshop_scr.ShowError("nothing to bake");
        }
    }

    /// <summary>
    /// Only opens a confirmation; the workshop calls ShureAutoLink on this transform if the user
    /// confirms.
    /// </summary>
    public void AutoLink()
    {
        workshop_scr.SetShureTarget("ShureAutoLink", transform);
        workshop_scr.AskIfShure("this will link all components to one seat, are you sure?");
    }
    /// <summary>
    /// Finds a component whose HBname is "Player" and writes its ID into every value whose
    /// declaration contains "input_controler-seat_cam", on every component. Because the search
    /// keeps overwriting seat_id, the last such component found wins. Only direct children of the
    /// bodies are scanned, which is where LoadVehicleFinal places components.
    /// </summary>
    public void ShureAutoLink()
    {
        workshop_scr.CancelShure();
        string seat_id = string.Empty;
        //look for the first seat
        foreach (Transform t in main_container)
        {
            if(t != fixed_node)
            {
                foreach (Transform tl in t)
                {
                    workshop_component ws_c = tl.GetComponent<workshop_component>();
                    if (ws_c != null)
                    {
                        if (ws_c.GetValue("HBname") == "Player")
                        {
                            seat_id = ws_c.GetValue("ID");
                        }
                    }
                }
            }
        }
        //no seat child return
        if (seat_id == string.Empty)
        {
            workshop_scr.ShowError("no seat found"); return;
        }
        //link all components
        foreach (Transform t in main_container)
        {
            if (t != fixed_node)
            {
                foreach (Transform tl in t)
                {
                    workshop_component ws_c = tl.GetComponent<workshop_component>();
                    if (ws_c != null)
                    {
                        for (int i = 0; i < ws_c.values.Length; i++)
                        {
                            if(ws_c != null)
                                if (ws_c.values[i].Contains("input_controler-seat_cam"))
                                {
                                    // vals is written directly instead of through SetValue; the
                                    // ApplyComponent broadcast below pushes the new values out.
                                    ws_c.vals[i] = seat_id;
                                }
                        }
                    }
                }
            }
        }
        main_container.BroadcastMessage("ApplyComponent");
        changed_someting = true;
    }

    /// <summary>
    /// Loadout file layout: a ushort component count, then per component a uint byte length
    /// followed by that many bytes from WriteComponentToBytes. Components come in
    /// GetComponentsInChildren order, and the file is overwritten each time.
    /// </summary>
    public void SaveLoadout()
    {
        workshop_component[] Components = main_container.GetComponentsInChildren<workshop_component>();

        MemoryStream m = new MemoryStream();
        BinaryWriter buf = new BinaryWriter(m);
        
        // The count is cast to ushort, so this layout holds at most 65535 components.
        buf.Write((ushort)Components.Length);

        //try to find all component and their componentdata
        for (int i = 0; i < Components.Length; i++)
        {
            byte[] ComponentData = Components[i].WriteComponentToBytes();

            buf.Write((uint)ComponentData.Length);
            foreach (byte cd in ComponentData)
            {
                buf.Write(cd);
            }
        }

        buf.Close();

        FileStream fs = new FileStream(asset_loadout_url + "loadout.txt", FileMode.Create);
        fs.Write(m.ToArray(), 0, m.ToArray().Length);
        fs.Close();
    }

    /// <summary>
    /// Reads the loadout and copies each record's values and vals into the live component whose ID,
    /// HBname and filename all match. A record with no match is skipped, and a missing file does
    /// nothing. Every component is re-applied afterwards.
    /// </summary>
    public void LoadLoadout()
    {
        workshop_component[] Components = main_container.GetComponentsInChildren<workshop_component>();
        //try to find all component and their componentdata
        if (!File.Exists(asset_loadout_url + "loadout.txt")) return;

        byte[] file = File.ReadAllBytes(asset_loadout_url + "loadout.txt");

        BinaryReader buf = new BinaryReader(new MemoryStream(file));
        int ComponentCount = buf.ReadUInt16();

        for (int i = 0; i < ComponentCount; i++)
        {
            // Reads the uint length written by SaveLoadout as a signed int; the same four bytes.
            int compData_size = buf.ReadInt32();
            // Each record is read as a ushort count followed by (type, id, value) string triples,
            // so this expects WriteComponentToBytes to produce exactly that layout.
            int values_count = buf.ReadUInt16();
            string[] values = new string[values_count];
            string[] vals = new string[values_count];
            string recorded_ID = string.Empty;
            string recorded_HBname = string.Empty;
            string recorded_filename = string.Empty;

            for (int j = 0; j < values_count; j++)
            {
                string[] resierString = new string[3];
                ReadStringArrayBytes(resierString, buf);
                // The type and id are joined back into the "<type> <id>" form that values uses.
                values[j] = resierString[0] + " " + resierString[1];
                vals[j] = resierString[2];
                
                if (resierString[1] == "ID")
                    recorded_ID = resierString[2];
                if (resierString[1] == "HBname")
                    recorded_HBname = resierString[2];
                if (resierString[1] == "filename")
                    recorded_filename = resierString[2];
            }
            
            foreach(workshop_component wscomp in Components)
            {
                if(wscomp.GetValue("ID") == recorded_ID &&
                   wscomp.GetValue("HBname") == recorded_HBname &&
                   wscomp.GetValue("filename") == recorded_filename)
                {
                    wscomp.values = values;
                    wscomp.vals = vals;
                    break;
                }
            }
        }

        buf.Close();

        foreach(workshop_component wscomp in Components)
        {
            wscomp.SendMessage("ApplyComponent");
        }
    }
    
    public void OpenPartSettingsManual(GameObject f)
    {
        workshop_scr.OpenCpartManual(f.GetComponent<info_holder>().info);
    }

    /// <summary>
    /// Bakes by streaming the existing vehicle file into a new buffer. The body, rigidbody and
    /// collider sections are copied, and each component block is replaced with fresh bytes from the
    /// live component that has the same ID. All bytes after the components (the joint sections) are
    /// copied unchanged. The result overwrites the same file.
    /// </summary>
    public IEnumerator SaveVehicleFinal(string filename)
    {
        float progress = 0.0f;
        workshop_scr.InitializeProgressBar("Baking vehicle");

        //READ VEHICLE FILE
        byte[] vehicle_data = File.ReadAllBytes(asset_vehicle_url + filename + ".txt");
        // The file must be in the layout LoadVehicleFinal reads; the reads and writes below follow
        // that layout section by section.
        BinaryReader buf = new BinaryReader(new MemoryStream(vehicle_data));//main stream

        MemoryStream vehicle_stream = new MemoryStream();
        BinaryWriter wbuf = new BinaryWriter(vehicle_stream);

        #region BODIE MESHES
        int bodie_count = buf.ReadUInt16();
        wbuf.Write((ushort)bodie_count);

        for (int i = 0; i < bodie_count; i++)
        {
            int bodie_bytes = (int)buf.ReadUInt32();
            wbuf.Write((uint)bodie_bytes);

            // Mesh bytes are copied as they are; only their uint length prefix is re-read.
            byte[] mesh_data = buf.ReadBytes(bodie_bytes);
            foreach (byte b in mesh_data)
                wbuf.Write(b);
        }
        #endregion
        #region RIGIDBODIE
        // Vector arrays are decoded and encoded again, so their min/max headers are recomputed
        // from the decoded values and not copied byte for byte.
        Vector3[] bodie_offsets = new Vector3[bodie_count];
        ReadVector3Array16bit(bodie_offsets, buf);
        WriteVector3Array16bit(bodie_offsets, wbuf);

        float[] bodie_masses = new float[bodie_count];
        ReadFloatArray16bit(bodie_masses, buf);
        WriteFloatArray16bit(bodie_masses, wbuf);

        Vector3[] bodie_center_of_mass = new Vector3[bodie_count];
        ReadVector3Array16bit(bodie_center_of_mass, buf);
        WriteVector3Array16bit(bodie_center_of_mass, wbuf);
        #endregion
        #region CALIDER
        int bodie_collider_count = buf.ReadUInt16();
        wbuf.Write((ushort)bodie_collider_count);

        for (int i = 0; i < bodie_collider_count; i++)
        {
            // Each collider's ushort body index is copied straight through.
            wbuf.Write(buf.ReadUInt16());
        }

        Vector3[] bodie_collider_localpos = new Vector3[bodie_collider_count];
        ReadVector3Array16bit(bodie_collider_localpos, buf);
        WriteVector3Array16bit(bodie_collider_localpos, wbuf);

        Vector3[] bodie_collider_size = new Vector3[bodie_collider_count];
        ReadVector3Array16bit(bodie_collider_size, buf);
        WriteVector3Array16bit(bodie_collider_size, wbuf);
        #endregion
        #region COMPONENTS
        // Live components are gathered before the frame waits; each old block is matched against
        // this array by ID.
        workshop_component[] comps = main_container.GetComponentsInChildren<workshop_component>();
        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        progress += 0.2f;
        workshop_scr.SetProgress(progress);

        int no_combine_obj_count = buf.ReadUInt16();
        wbuf.Write((ushort)no_combine_obj_count);

        int[] workshop_component_bodie_index = new int[no_combine_obj_count];
        for (int i = 0; i < no_combine_obj_count; i++)
        {
            workshop_component_bodie_index[i] = buf.ReadUInt16();
            wbuf.Write((ushort)workshop_component_bodie_index[i]);
        }
        
        Vector3[] workshop_component_offsets = new Vector3[no_combine_obj_count];
        Vector3[] workshop_component_eulers = new Vector3[no_combine_obj_count];
        ReadVector3Array16bit(workshop_component_offsets, buf);
        ReadVector3Array16bit(workshop_component_eulers, buf);
        WriteVector3Array16bit(workshop_component_offsets, wbuf);
        WriteVector3Array16bit(workshop_component_eulers, wbuf);
        
        for (int i = 0; i < no_combine_obj_count; i++)
        {
            // The old block's length is read but not used to skip. The block is consumed by
            // parsing its ushort value count and string triples, so this expects a block to hold
            // nothing else.
            int workshop_component_byte_count = buf.ReadInt32();

            //read values and vals and find matching component.
            string the_id = string.Empty;
            int read_value_count = buf.ReadUInt16();
            string[] read_values = new string[read_value_count];
            string[] read_vals = new string[read_value_count];
            for (int ii = 0; ii < read_value_count; ii++)
            {
                string[] arr_str = new string[3];
                ReadStringArrayBytes(arr_str, buf);
                read_values[ii] = arr_str[0] + " " + arr_str[1];
                read_vals[ii] = arr_str[2];
                if (arr_str[1] == "ID") the_id = arr_str[2];
            }

            // A block without an ID entry writes nothing in its place, so the output then has one
            // fewer component block than the count copied above.
            if (the_id == string.Empty)
            {
                Debug.Log("WTF NOT FOUND MATCHING COMPONENT ID");
                continue;
            }
            for (int ii = 0; ii < comps.Length; ii++)
            {
                if (comps[ii].GetValue("ID") == the_id)
                {
                    // The replacement is prefixed with an int length, the same four bytes
                    // LoadVehicleFinal reads with ReadInt32.
                    byte[] new_component_data = comps[ii].WriteComponentToBytes();
                    wbuf.Write((int)new_component_data.Length);
                    foreach (byte b in new_component_data)
                        wbuf.Write((byte)b);
                }
            }
        }
        #endregion

        // Everything left in the source stream is copied byte for byte.
        while (buf.BaseStream.Position < buf.BaseStream.Length)
            wbuf.Write(buf.ReadByte());

        buf.Close();
        wbuf.Close();

        FileStream fs_mesh = new FileStream(asset_vehicle_url + filename + ".txt", FileMode.Create);
        fs_mesh.Write(vehicle_stream.ToArray(), 0, vehicle_stream.ToArray().Length);
        fs_mesh.Close();

        main_bake_indicator.SendMessage("Play", true);
        workshop_scr.EndProgressBar();
        is_baking = false;
        forgot_to_bake = false;
    }

    /// <summary>
    /// Destroys every body under main_container except fixed_node. Destroy takes effect at the end
    /// of the frame, so callers must wait a frame before relying on the children being gone.
    /// </summary>
    private void ClearAll()
    {
        foreach (Transform te in main_container)
        {
            if (te != fixed_node)
            {
                Destroy(te.gameObject);
            }
        }
    }

    /// <summary>
    /// Each enum helper below stores one value as its name in UTF-16 (Encoding.Unicode) with a
    /// ushort byte-length prefix. For example "Free" is the prefix 8 followed by 8 bytes. Names are
    /// used instead of numbers so the matching Read helper can map them back.
    /// </summary>
    static void WriteProjectionModeArrayBytes(JointProjectionMode[] arr, BinaryWriter buf)
    {
        foreach (JointProjectionMode b in arr)
        {
            string res = "None";
            switch (b)
            {
                case JointProjectionMode.None:
                    res = "None";
                    break;
                case JointProjectionMode.PositionAndRotation:
                    res = "PositionAndRotation";
                    break;
                case JointProjectionMode.PositionOnly:
                    res = "PositionOnly";
                    break;
                default:
                    break;
            }
            byte[] data = System.Text.Encoding.Unicode.GetBytes(res);
            buf.Write((ushort)data.Length);
            foreach (byte b2 in data)
            {
                buf.Write(b2);
            }
        }
    }

    static void WriteJointMotionArrayBytes(ConfigurableJointMotion[] arr, BinaryWriter buf)
    {
        foreach (ConfigurableJointMotion b in arr)
        {
            string res = "Free";
            switch (b)
            {
                case ConfigurableJointMotion.Free:
                    res = "Free";
                    break;
                case ConfigurableJointMotion.Limited:
                    res = "Limited";
                    break;
                case ConfigurableJointMotion.Locked:
                    res = "Locked";
                    break;
                default:
                    break;
            }
            byte[] data = System.Text.Encoding.Unicode.GetBytes(res.ToString());
            buf.Write((ushort)data.Length);
            foreach (byte b2 in data)
            {
                buf.Write(b2);
            }
        }
    }

    static void WriteRotationDriveModeArrayBytes(RotationDriveMode[] arr, BinaryWriter buf)
    {
        foreach (RotationDriveMode b in arr)
        {
            string res = "Slerp";
            switch (b)
            {
                case RotationDriveMode.Slerp:
                    res = "Slerp";
                    break;
                case RotationDriveMode.XYAndZ:
                    res = "XYAndZ";
                    break;
                default:
                    break;
            }
            byte[] data = System.Text.Encoding.Unicode.GetBytes(res.ToString());
            buf.Write((ushort)data.Length);
            foreach (byte b2 in data)
            {
                buf.Write(b2);
            }
        }
    }

    /// <summary>
    /// Per drive: the mode name in the string form above, then positionSpring, positionDamper and
    /// maximumForce as 4-byte floats. ReadJointDriveArrayBytes reads in the same order.
    /// </summary>
    static void WriteJointDriveArrayBytes(JointDrive[] arr, BinaryWriter buf)
    {
        foreach (JointDrive b in arr)
        {
            string res = "None";
            switch (b.mode)
            {
                case JointDriveMode.None:
                    res = "None";
                    break;
                case JointDriveMode.Position:
                    res = "Position";
                    break;
                case JointDriveMode.PositionAndVelocity:
                    res = "PositionAndVelocity";
                    break;
                case JointDriveMode.Velocity:
                    res = "Velocity";
                    break;
                default:
                    break;
            }
            byte[] data = System.Text.Encoding.Unicode.GetBytes(res);
            buf.Write((ushort)data.Length);
            foreach (byte b2 in data)
            {
                buf.Write(b2);
            }
            buf.Write((float)b.positionSpring);
            buf.Write((float)b.positionDamper);
            buf.Write((float)b.maximumForce);
        }
    }

    static void WriteJointSpringArrayBytes(JointSpring[] arr, BinaryWriter buf)
    {
        foreach (JointSpring j in arr)
        {
            buf.Write((float)j.spring);
            buf.Write((float)j.damper);
            buf.Write((float)j.targetPosition);
        }
    }

    /// <summary>
    /// freeSpin is stored as a ushort 0 or 1 after the two floats.
    /// </summary>
    static void WriteJointMotorArrayBytes(JointMotor[] arr, BinaryWriter buf)
    {
        foreach (JointMotor j in arr)
        {
            buf.Write((float)j.targetVelocity);
            buf.Write((float)j.force);
            int val = 0; if (j.freeSpin) val = 1;
            buf.Write((ushort)val);
        }
    }

    static void WriteJointLimitsArrayBytes(JointLimits[] arr, BinaryWriter buf)
    {
        foreach (JointLimits j in arr)
        {
            buf.Write((float)j.min);
            buf.Write((float)j.minBounce);
            buf.Write((float)j.max);
            buf.Write((float)j.maxBounce);
        }
    }

    /// <summary>
    /// Four floats per limit in the order limit, bounciness, spring, damper, which
    /// ReadSoftJointLimitsArrayBytes expects.
    /// </summary>
    static void WriteSoftJointLimitsArrayBytes(SoftJointLimit[] arr, BinaryWriter buf)
    {
        foreach (SoftJointLimit j in arr)
        {
            buf.Write(j.limit);
            buf.Write(j.bounciness);
            buf.Write(j.spring);
            buf.Write(j.damper);
        }
    }

    /// <summary>
    /// Each bool is a ushort 0 or 1; ReadBoolArrayBytes treats any nonzero value as true.
    /// </summary>
    static void WriteBoolArrayBytes(bool[] arr, BinaryWriter buf)
    {
        foreach (var b in arr)
        {
            int value = 0;
            if (b) value = 1;
            buf.Write((ushort)value);
        }
    }

    /// <summary>
    /// Each string is a ushort byte count followed by its UTF-16 bytes, so a string holds at most
    /// 32767 characters.
    /// </summary>
    static void WriteStringArrayBytes(string[] arr, BinaryWriter buf)
    {
        foreach (string r in arr)
        {
            byte[] val = Encoding.Unicode.GetBytes(r);
            ushort size = (ushort)val.Length;
            buf.Write(size);
            foreach (byte b in val)
            {
                buf.Write(b);
            }
        }
    }

    /// <summary>
    /// Packs each component from the range -1..1 into one byte as v×127+128, clamped. For example 1
    /// → 255, 0 → 128, -1 → 1. ReadVector3ArrayBytes undoes this as (b-128)/127. Values outside the
    /// range saturate.
    /// </summary>
    static void WriteVector3ArrayBytes(Vector3[] arr, BinaryWriter buf)
    {
        foreach (var v in arr)
        {
            byte x_byte = (byte)Mathf.Clamp((v.x * 127) + 128, 0, 255);
            byte y_byte = (byte)Mathf.Clamp((v.y * 127) + 128, 0, 255);
            byte z_byte = (byte)Mathf.Clamp((v.z * 127) + 128, 0, 255);
            buf.Write(x_byte);
            buf.Write(y_byte);
            buf.Write(z_byte);
        }
    }

    /// <summary>
    /// Writes six floats (min.x, max.x, min.y, max.y, min.z, max.z), then each vector as three
    /// ushorts spread over that box. An empty array writes nothing, and the reader skips its header
    /// the same way.
    /// </summary>
    static void WriteVector3Array16bit(Vector3[] arr, BinaryWriter buf)
    {
        if (arr.Length == 0) return;

        // Starting from a 0.001 box around the first vector keeps every axis range above zero, so
        // a single vector or a flat axis never divides by zero. With one vector v, min = v-0.0005
        // and max = v+0.0005, so v is stored as 32767.
        Bounds bound = new Bounds(arr[0], new Vector3(0.001f, 0.001f, 0.001f));
        foreach (Vector3 v in arr)
        {
            bound.Encapsulate(v);
        }

        Vector3 min = bound.min;
        Vector3 max = bound.max;

        buf.Write(min.x);
        buf.Write(max.x);
        buf.Write(min.y);
        buf.Write(max.y);
        buf.Write(min.z);
        buf.Write(max.z);

        foreach (var v in arr)
        {
            // Example on x with points 0 and 2: min.x = -0.0005 and max.x = 2, so 0 →
            // 0.0005/2.0005×65535 ≈ 16 and 2 → 65535. Decoding 16 gives about 0.00001.
            float x_float = ((v.x - min.x) / (max.x - min.x)) * 65535;
            float y_float = ((v.y - min.y) / (max.y - min.y)) * 65535;
            float z_float = ((v.z - min.z) / (max.z - min.z)) * 65535;
            ushort x_short = (ushort)Mathf.Clamp(x_float, 0, 65535);
            ushort y_short = (ushort)Mathf.Clamp(y_float, 0, 65535);
            ushort z_short = (ushort)Mathf.Clamp(z_float, 0, 65535);
            buf.Write(x_short);
            buf.Write(y_short);
            buf.Write(z_short);
        }
    }

    /// <summary>
    /// Same header-plus-ushort layout as the Vector3 version, on two axes, with the 0.001 padding
    /// applied by hand instead of through Bounds.
    /// </summary>
    static void WriteVector2Array16bit(Vector2[] arr, BinaryWriter buf)
    {
        if (arr.Length == 0) return;

        Vector2 min = arr[0] - new Vector2(0.001f, 0.001f);
        Vector2 max = arr[0] + new Vector2(0.001f, 0.001f);
        foreach (Vector2 v in arr)
        {
            min.x = Mathf.Min(min.x, v.x);
            min.y = Mathf.Min(min.y, v.y);
            
            max.x = Mathf.Max(max.x, v.x);
            max.y = Mathf.Max(max.y, v.y);
        }

        buf.Write(min.x);
        buf.Write(max.x);
        buf.Write(min.y);
        buf.Write(max.y);

        foreach (var v in arr)
        {
            float x_float = ((v.x - min.x) / (max.x - min.x)) * 65535;
            float y_float = ((v.y - min.y) / (max.y - min.y)) * 65535;

            ushort x_short = (ushort)x_float;
            ushort y_short = (ushort)y_float;

            buf.Write(x_short);
            buf.Write(y_short);
        }
    }

    /// <summary>
    /// Each quaternion is stored as four full 4-byte floats (x, y, z, w), with no header and no
    /// quantizing.
    /// </summary>
    static void WriteQuaternionArray16bit(Quaternion[] arr, BinaryWriter buf)
    {
        if (arr.Length == 0) return;

        foreach (var v in arr)
        {
            float x_float = v.x;
            float y_float = v.y;
            float z_float = v.z;
            float w_float = v.w;

            buf.Write(x_float);
            buf.Write(y_float);
            buf.Write(z_float);
            buf.Write(w_float);
        }
    }

    /// <summary>
    /// Plain 4-byte floats, one per entry, with no header; an empty array writes nothing.
    /// </summary>
    static void WriteFloatArray16bit(float[] arr, BinaryWriter buf)
    {
        if (arr.Length == 0) return;
        foreach (float x_float in arr)
        {
            buf.Write(x_float);
        }
    }

    /// <summary>
    /// The enum readers fill a caller-sized array; the caller decides the count. An unknown name
    /// leaves that entry at the enum's default.
    /// </summary>
    static void ReadJointMotionArrayBytes(ConfigurableJointMotion[] arr, BinaryReader buf)
    {
        int count = arr.Length;
        for (int i = 0; i < count; i++)
        {
            int data_count = buf.ReadUInt16();
            byte[] data = new byte[data_count];
            for (int j = 0; j < data_count; j++)
            {
                data[j] = buf.ReadByte();
            }
            string res = Encoding.Unicode.GetString(data);
            switch (res)
            {
                case "Free":
                    arr[i] = ConfigurableJointMotion.Free;
                    break;
                case "Limited":
                    arr[i] = ConfigurableJointMotion.Limited;
                    break;
                case "Locked":
                    arr[i] = ConfigurableJointMotion.Locked;
                    break;
                default:
                    break;
            }
        }
    }

    static void ReadProjectionModeArrayBytes(JointProjectionMode[] arr,BinaryReader buf)
    {
        int count = arr.Length;
        for (int i = 0; i < count; i++)
        {
            int data_count = buf.ReadUInt16();
            byte[] data = new byte[data_count];
            for (int j = 0; j < data_count; j++)
            {
                data[j] = buf.ReadByte();
            }
            string res = Encoding.Unicode.GetString(data);
            switch (res)
            {
                case "None":
                    arr[i] = JointProjectionMode.None;
                    break;
                case "PositionAndRotation":
                    arr[i] = JointProjectionMode.PositionAndRotation;
                    break;
                case "PositionOnly":
                    arr[i] = JointProjectionMode.PositionOnly;
                    break;
                default:
                    break;
            }
        }
    }

    static void ReadRotationDriveModeArrayBytes(RotationDriveMode[] arr, BinaryReader buf)
    {
        int count = arr.Length;
        for (int i = 0; i < count; i++)
        {
            int data_count = buf.ReadUInt16();
            byte[] data = new byte[data_count];
            for (int j = 0; j < data_count; j++)
            {
                data[j] = buf.ReadByte();
            }
            string res = Encoding.Unicode.GetString(data);
            switch (res)
            {
                case "Slerp":
                    arr[i] = RotationDriveMode.Slerp;
                    break;
                case "XYAndZ":
                    arr[i] = RotationDriveMode.XYAndZ;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Fills only mode, positionSpring, positionDamper and maximumForce; other JointDrive fields
    /// keep the array's default values.
    /// </summary>
    static void ReadJointDriveArrayBytes(JointDrive[] arr, BinaryReader buf)
    {
        int count = arr.Length;
        for (int i = 0; i < count; i++)
        {
            int data_count = buf.ReadUInt16();
            byte[] data = new byte[data_count];
            for (int j = 0; j < data_count; j++)
            {
                data[j] = buf.ReadByte();
            }
            string res = Encoding.Unicode.GetString(data);
            switch (res)
            {
                case "None":
                    arr[i].mode = JointDriveMode.None;
                    break;
                case "Position":
                    arr[i].mode = JointDriveMode.Position;
                    break;
                case "PositionAndVelocity":
                    arr[i].mode = JointDriveMode.PositionAndVelocity;
                    break;
                case "Velocity":
                    arr[i].mode = JointDriveMode.Velocity;
                    break;
                default:
                    break;
            }

            arr[i].positionSpring = buf.ReadSingle();
            arr[i].positionDamper = buf.ReadSingle();
            arr[i].maximumForce = buf.ReadSingle();
        }
    }

    static void ReadJointSpringArrayBytes(JointSpring[] arr, BinaryReader buf)
    {
        int count = arr.Length;
        for (int i = 0; i < count; i++)
        {
            arr[i].spring = buf.ReadSingle();
            arr[i].damper = buf.ReadSingle();
            arr[i].targetPosition = buf.ReadSingle();
        }
    }

    static void ReadJointMotorArrayBytes(JointMotor[] arr, BinaryReader buf)
    {
        int count = arr.Length;
        for (int i = 0; i < count; i++)
        {
            arr[i].targetVelocity = buf.ReadSingle();
            arr[i].force = buf.ReadSingle();
            int free_spin_val = buf.ReadUInt16();
            arr[i].freeSpin = true; if(free_spin_val == 0) arr[i].freeSpin = false;
        }
    }

    static void ReadJointLimitsArrayBytes(JointLimits[] arr, BinaryReader buf)
    {
        int count = arr.Length;
        for (int i = 0; i < count; i++)
        {
            arr[i].min = buf.ReadSingle();
            arr[i].minBounce = buf.ReadSingle();
            arr[i].max = buf.ReadSingle();
            arr[i].maxBounce = buf.ReadSingle();
        }
    }

    static void ReadSoftJointLimitsArrayBytes(SoftJointLimit[] arr, BinaryReader buf)
    {
        int count = arr.Length;
        for (int i = 0; i < count; i++)
        {
            arr[i].limit = buf.ReadSingle();
            arr[i].bounciness = buf.ReadSingle();
            arr[i].spring = buf.ReadSingle();
            arr[i].damper = buf.ReadSingle();
        }
    }

    static void ReadBoolArrayBytes(bool[] arr, BinaryReader buf)
    {
        int count = arr.Length;
        for (int i = 0; i < count; i++)
        {
            arr[i] = true;
            int value = buf.ReadUInt16();
            if (value == 0) arr[i] = false;
        }
    }

    /// <summary>
    /// The caller sets the count through the array length; LoadLoadout and SaveVehicleFinal pass
    /// arrays of 3 to read a (type, id, value) triple.
    /// </summary>
    static void ReadStringArrayBytes(string[] arr, BinaryReader buf)
    {
        int count = arr.Length;
        for (int i = 0; i < count; i++)
        {
            int x_val = buf.ReadUInt16();
            byte[] x_val_arr = new byte[x_val];
            for (int j = 0; j < x_val_arr.Length; j++)
            {
                x_val_arr[j] = buf.ReadByte();
            }
            arr[i] = Encoding.Unicode.GetString(x_val_arr);
        }
    }

    static void ReadVector3ArrayBytes(Vector3[] arr, BinaryReader buf)
    {
        int count = arr.Length;
        for (int i = 0; i < count; i++)
        {
            byte x_byte = buf.ReadByte();
            byte y_byte = buf.ReadByte();
            byte z_byte = buf.ReadByte();

            float x_float = ((float)x_byte - 128f) / 127f;
            float y_float = ((float)y_byte - 128f) / 127f;
            float z_float = ((float)z_byte - 128f) / 127f;

            arr[i] = new Vector3(x_float,y_float,z_float);
        }
    }

    /// <summary>
    /// Reverses WriteVector3Array16bit: value = s/65535 × (max-min) + min per axis. An empty array
    /// reads no header, matching the writer.
    /// </summary>
    static void ReadVector3Array16bit(Vector3[] arr, BinaryReader buf)
    {
        int count = arr.Length;
        if (count == 0) return;

        Vector3 min;
        Vector3 max;

        min.x = buf.ReadSingle();
        max.x = buf.ReadSingle();
        min.y = buf.ReadSingle();
        max.y = buf.ReadSingle();
        min.z = buf.ReadSingle();
        max.z = buf.ReadSingle();

        for (int i = 0; i < count; i++)
        {
            ushort x_short = buf.ReadUInt16();
            ushort y_short = buf.ReadUInt16();
            ushort z_short = buf.ReadUInt16();

            float x_float = ((float)x_short / 65535) * (max.x - min.x) + min.x;
            float y_float = ((float)y_short / 65535) * (max.y - min.y) + min.y;
            float z_float = ((float)z_short / 65535) * (max.z - min.z) + min.z;

            arr[i] = new Vector3(x_float, y_float, z_float);
        }
    }

    static void ReadVector2Array16bit(Vector2[] arr, BinaryReader buf)
    {
        int count = arr.Length;
        if (count == 0) return;

        Vector2 min;
        Vector2 max;

        min.x = buf.ReadSingle();
        max.x = buf.ReadSingle();
        min.y = buf.ReadSingle();
        max.y = buf.ReadSingle();

        for (int i = 0; i < count; i++)
        {
            ushort x_short = buf.ReadUInt16();
            ushort y_short = buf.ReadUInt16();

            float x_float = ((float)x_short / 65535) * (max.x - min.x) + min.x;
            float y_float = ((float)y_short / 65535) * (max.y - min.y) + min.y;

            arr[i] = new Vector2(x_float, y_float);
        }
    }

    static void ReadQuaternionArray16bit(Quaternion[] arr, BinaryReader buf)
    {
        int count = arr.Length;
        if (count == 0) return;

        for (int i = 0; i < count; i++)
        {
            float x_float = buf.ReadSingle();
            float y_float = buf.ReadSingle();
            float z_float = buf.ReadSingle();
            float w_float = buf.ReadSingle();

            arr[i] = new Quaternion(x_float, y_float, z_float, w_float);
        }
    }

    static void ReadFloatArray16bit(float[] arr, BinaryReader buf)
    {
        int count = arr.Length;
        if (count == 0) return;

        for (int i = 0; i < count; i++)
        {
            arr[i] = buf.ReadSingle();
        }
    }

    /// <summary>
    /// Rebuilds the vehicle from its file over several frames, with a progress bar. Bodies come
    /// first, then their box colliders, then components, then hinge, spring, character and
    /// configurable joints in that order. Selectors are then added to named components and the
    /// loadout values are applied. Every section must be read in exactly this order, because the
    /// stream has no markers between sections.
    /// </summary>
    IEnumerator LoadVehicleFinal(string filename)
    {
        float progress = 0.0f;
        workshop_scr.InitializeProgressBar("Loading vehicle");

        ClearAll();

        // Lets ClearAll's deferred Destroy calls finish before new bodies are added under
        // main_container.
        yield return new WaitForEndOfFrame();

        //open file and create stream
        byte[] vehicle_data = File.ReadAllBytes(asset_vehicle_url + filename + ".txt");
        BinaryReader buf = new BinaryReader(new MemoryStream(vehicle_data));//main stream

        //read how many rigidbodies it should have
        int bodie_count = buf.ReadUInt16();

        Mesh[] bodie_meshes = new Mesh[bodie_count];

        for (int i = 0; i < bodie_count; i++)
        {
            int bodie_bytes = (int)buf.ReadUInt32();
            // Each mesh is a uint byte length followed by bytes that workshop_scr.ReadMesh turns
            // into a Mesh.
            bodie_meshes[i] = workshop_scr.ReadMesh(buf.ReadBytes(bodie_bytes));
        }

        Vector3[] bodie_offsets = new Vector3[bodie_count];
        ReadVector3Array16bit(bodie_offsets, buf);

        float[] bodie_masses = new float[bodie_count];
        ReadFloatArray16bit(bodie_masses, buf);

        // Read to keep the stream in step, but not applied to the rigidbodies below.
        Vector3[] bodie_center_of_mass = new Vector3[bodie_count];
        ReadVector3Array16bit(bodie_center_of_mass, buf);

        // Each collider belongs to the body whose index is stored here, an index into bodie_list.
        int bodie_collider_count = buf.ReadUInt16();
        int[] bodie_collider_index = new int[bodie_collider_count];
        for (int i = 0; i < bodie_collider_count; i++)
        {
            bodie_collider_index[i] = buf.ReadUInt16();
        }

        Vector3[] bodie_collider_localpos = new Vector3[bodie_collider_count];
        ReadVector3Array16bit(bodie_collider_localpos, buf);

        Vector3[] bodie_collider_size = new Vector3[bodie_collider_count];
        ReadVector3Array16bit(bodie_collider_size, buf);
        
        yield return new WaitForEndOfFrame();

        progress = 0.1f;
        workshop_scr.SetProgress(progress);

        bodie_list.Clear();
        for (int i = 0; i < bodie_count; i++)
        {
            Transform new_body = Instantiate(empty_chassis, Vector3.zero, Quaternion.identity) as Transform;
            new_body.parent = main_container;
            new_body.localEulerAngles = Vector3.zero;
            // Offsets are local to fixed_node, so the vehicle appears wherever fixed_node is.
            new_body.position = fixed_node.TransformPoint(bodie_offsets[i]);
            
            // A body with an empty mesh loses its renderer parts and keeps only its physics.
            if(bodie_meshes[i].vertexCount == 0)
            {
                Destroy(new_body.GetComponent<MeshFilter>());
                Destroy(new_body.GetComponent<MeshRenderer>());
            }
            else
            {
                new_body.GetComponent<MeshFilter>().mesh = bodie_meshes[i];
            }
            // Bodies start kinematic; TogglePhysics is the only place that lets them move.
            new_body.rigidbody.isKinematic = true;
            new_body.rigidbody.mass = bodie_masses[i];
            new_body.gameObject.layer = LayerMask.NameToLayer("phy_part");

            Bodie new_bodie = new Bodie();
            new_bodie.bodie = new_body;
            new_bodie.bodie_offset = bodie_offsets[i];
            new_bodie.bodie_eulers = Vector3.zero;
            bodie_list.Add(new_bodie);
        }

        yield return new WaitForEndOfFrame();
        progress = 0.15f;
        workshop_scr.SetProgress(progress);

        for (int i = 0; i < bodie_collider_count; i++)
        {
            //read collider data from rb info
            Transform bodie_collider = Instantiate(empty_gameObject, Vector3.zero, Quaternion.identity) as Transform;
            bodie_collider.gameObject.layer = LayerMask.NameToLayer("vehicle_phy");
            bodie_collider.gameObject.name = "col" + i.ToString();
            // A collider index beyond bodie_list throws here and stops the coroutine partway
            // through the load.
            bodie_collider.parent = bodie_list[bodie_collider_index[i]].bodie;
            bodie_collider.position = fixed_node.TransformPoint(bodie_collider_localpos[i]);
            bodie_collider.localEulerAngles = Vector3.zero;
            
            BoxCollider new_col = bodie_collider.gameObject.AddComponent<BoxCollider>();
            new_col.size = bodie_collider_size[i];
        }
        
        List<Transform> all_comps = new List<Transform>();

        //LOAD CHILDREN COMPONENTS	
        int no_combine_obj_count = buf.ReadUInt16();
        int[] workshop_component_bodie_index = new int[no_combine_obj_count];
        for (int i = 0; i < no_combine_obj_count; i++)
        {
            workshop_component_bodie_index[i] = buf.ReadUInt16();
        }

        Vector3[] workshop_component_offsets = new Vector3[no_combine_obj_count];
        Vector3[] workshop_component_eulers = new Vector3[no_combine_obj_count];
        ReadVector3Array16bit(workshop_component_offsets, buf);
        ReadVector3Array16bit(workshop_component_eulers, buf);

        // Components are created in file order and collected in all_comps. The joint records below
        // refer to components by their index in that list.
        for (int i = 0; i < no_combine_obj_count; i++)
        {
            Transform no_combine_obj = Instantiate(empty_gameObject, Vector3.zero, Quaternion.identity) as Transform;
            no_combine_obj.parent = bodie_list[workshop_component_bodie_index[i]].bodie;
            // The local rotation is set after parenting and the world position after that; the
            // stored eulers are relative to the body and the offsets to fixed_node.
            no_combine_obj.localEulerAngles = workshop_component_eulers[i];
            no_combine_obj.position = fixed_node.TransformPoint(workshop_component_offsets[i]);
            workshop_component new_components = no_combine_obj.gameObject.AddComponent<workshop_component>();
            int workshop_component_byte_count = buf.ReadInt32();
            new_components.ReadComponentFromBytes(buf.ReadBytes(workshop_component_byte_count));

            // LoadFromFilename runs only after the component's values are read, since it works
            // from them. The following frame wait comes before MyVehicle is broadcast to the new
            // children.
            new_components.LoadFromFilename();

            yield return new WaitForEndOfFrame();

            new_components.gameObject.BroadcastMessage("MyVehicle", true, SendMessageOptions.DontRequireReceiver);
            all_comps.Add(no_combine_obj);
        }

        yield return new WaitForEndOfFrame();

        progress = 0.2f;
        workshop_scr.SetProgress(progress);

        //READ JOINTS

        //HINGES
        int hinge_joint_count = buf.ReadUInt16();

        Vector3[] hinge_anchors = new Vector3[hinge_joint_count];
        Vector3[] hinge_axiss = new Vector3[hinge_joint_count];

        int[] hinge_from_index = new int[hinge_joint_count];
        int[] hinge_to_index = new int[hinge_joint_count];
        int[] hinge_component_index = new int[hinge_joint_count];

        bool[] hinge_usesprings = new bool[hinge_joint_count];
        JointSpring[] hinge_springs = new JointSpring[hinge_joint_count];

        bool[] hinge_usemotors = new bool[hinge_joint_count];
        JointMotor[] hinge_motors = new JointMotor[hinge_joint_count];

        bool[] hinge_uselimits = new bool[hinge_joint_count];
        JointLimits[] hinge_limits = new JointLimits[hinge_joint_count];

        // Every joint section starts with its count and then a (from body, to body, component)
        // ushort triple per joint. The per-field arrays follow, each covering all joints of that
        // section.
        for (int i = 0; i < hinge_joint_count; i++)
        {
            hinge_from_index[i] = buf.ReadUInt16();
            hinge_to_index[i] = buf.ReadUInt16();
            hinge_component_index[i] = buf.ReadUInt16();
        }

        ReadVector3Array16bit(hinge_anchors, buf);
        ReadVector3Array16bit(hinge_axiss, buf);

        ReadBoolArrayBytes(hinge_usesprings, buf);
        ReadJointSpringArrayBytes(hinge_springs, buf);

        ReadBoolArrayBytes(hinge_usemotors, buf);
        ReadJointMotorArrayBytes(hinge_motors, buf);

        ReadBoolArrayBytes(hinge_uselimits, buf);
        ReadJointLimitsArrayBytes(hinge_limits, buf);
        
        for (int i = 0; i < hinge_joint_count; i++)
        {
            Debug.Log(hinge_from_index[i]);
            // The joint goes on the "from" body and connects to the "to" body's rigidbody.
            HingeJoint hinge_joint = bodie_list[hinge_from_index[i]].bodie.gameObject.AddComponent<HingeJoint>();
            hinge_joint.anchor = hinge_anchors[i];
            hinge_joint.axis = hinge_axiss[i];
            hinge_joint.connectedBody = bodie_list[hinge_to_index[i]].bodie.rigidbody;
            hinge_joint.useSpring = hinge_usesprings[i];
            hinge_joint.spring = hinge_springs[i];
            hinge_joint.useMotor = hinge_usemotors[i];
            hinge_joint.motor = hinge_motors[i];
            hinge_joint.useLimits = hinge_uselimits[i];
            hinge_joint.limits = hinge_limits[i];
            
            // The component index is read as a ushort, so ushort.MaxValue (65535) is what marks a
            // joint with no owning component. Any other index is sent JointEnlist with the new
            // joint.
            if (hinge_component_index[i] != -1 && hinge_component_index[i] != ushort.MaxValue)
            {
                all_comps[hinge_component_index[i]].SendMessage("JointEnlist", hinge_joint);
            }
            else
                Debug.Log("hinge compo index = -1");
        }

        yield return new WaitForEndOfFrame();

        progress = 0.25f;
        workshop_scr.SetProgress(progress);

        //SPRINGS
        int spring_joint_count = buf.ReadUInt16();

        Vector3[] spring_anchors = new Vector3[spring_joint_count];
        
        int[] spring_from_index = new int[spring_joint_count];
        int[] spring_to_index = new int[spring_joint_count];
        int[] spring_component_index = new int[spring_joint_count];

        float[] spring_springs = new float[spring_joint_count];
        float[] spring_dampers = new float[spring_joint_count];
        float[] spring_mindist = new float[spring_joint_count];
        float[] spring_maxdist = new float[spring_joint_count];

        for (int i = 0; i < spring_joint_count; i++)
        {
            spring_from_index[i] = buf.ReadUInt16();
            spring_to_index[i] = buf.ReadUInt16();
            spring_component_index[i] = buf.ReadUInt16();
        }

        ReadVector3Array16bit(spring_anchors, buf);

        // Spring parameters are plain float arrays, one value per joint each.
        ReadFloatArray16bit(spring_springs, buf);
        ReadFloatArray16bit(spring_dampers, buf);
        ReadFloatArray16bit(spring_mindist, buf);
        ReadFloatArray16bit(spring_maxdist, buf);

        for (int i = 0; i < spring_joint_count; i++)
        {
            SpringJoint spring_joint = bodie_list[spring_from_index[i]].bodie.gameObject.AddComponent<SpringJoint>();
            spring_joint.anchor = spring_anchors[i];
            spring_joint.connectedBody = bodie_list[spring_to_index[i]].bodie.rigidbody;
            spring_joint.spring = spring_springs[i];
            spring_joint.damper = spring_dampers[i];
            spring_joint.minDistance = spring_mindist[i];
            spring_joint.maxDistance = spring_maxdist[i];

            if (spring_component_index[i] != -1 && spring_component_index[i] != ushort.MaxValue)
            {
                all_comps[spring_component_index[i]].SendMessage("JointEnlist", spring_joint);
            }
            else
                Debug.Log("spring compo index = -1");
        }

        yield return new WaitForEndOfFrame();

        progress = 0.3f;
        workshop_scr.SetProgress(progress);

        //CHARACTER
        int char_joint_count = buf.ReadUInt16();

        Vector3[] char_anchors = new Vector3[char_joint_count];
        Vector3[] char_axiss = new Vector3[char_joint_count];

        int[] char_from_index = new int[char_joint_count];
        int[] char_to_index = new int[char_joint_count];
        int[] char_component_index = new int[char_joint_count];

        SoftJointLimit[] char_lowtwistlimit = new SoftJointLimit[char_joint_count];
        SoftJointLimit[] char_hightwistlimit = new SoftJointLimit[char_joint_count];
        SoftJointLimit[] char_swing1limit = new SoftJointLimit[char_joint_count];
        SoftJointLimit[] char_swing2limit = new SoftJointLimit[char_joint_count];

        for (int i = 0; i < char_joint_count; i++)
        {
            char_from_index[i] = buf.ReadUInt16();
            char_to_index[i] = buf.ReadUInt16();
            char_component_index[i] = buf.ReadUInt16();
        }

        ReadVector3Array16bit(char_anchors, buf);
        ReadVector3Array16bit(char_axiss, buf);

        // The four soft limits are read for every character joint: low twist, high twist, swing 1,
        // swing 2.
        ReadSoftJointLimitsArrayBytes(char_lowtwistlimit, buf);
        ReadSoftJointLimitsArrayBytes(char_hightwistlimit, buf);
        ReadSoftJointLimitsArrayBytes(char_swing1limit, buf);
        ReadSoftJointLimitsArrayBytes(char_swing2limit, buf);

        for (int i = 0; i < char_joint_count; i++)
        {
            CharacterJoint char_joint = bodie_list[char_from_index[i]].bodie.gameObject.AddComponent<CharacterJoint>();
            char_joint.anchor = char_anchors[i];
            char_joint.axis = char_axiss[i];
            char_joint.connectedBody = bodie_list[char_to_index[i]].bodie.rigidbody;
            char_joint.lowTwistLimit = char_lowtwistlimit[i];
            char_joint.highTwistLimit = char_hightwistlimit[i];
            char_joint.swing1Limit = char_swing1limit[i];
            char_joint.swing2Limit = char_swing2limit[i];

            if (char_component_index[i] != -1 && char_component_index[i] != ushort.MaxValue)
            {
                all_comps[char_component_index[i]].SendMessage("JointEnlist", char_joint);
            }
            else
                Debug.Log("char compo index = -1");
        }

        yield return new WaitForEndOfFrame();

        progress = 0.35f;
        workshop_scr.SetProgress(progress);

        //CONFIGURABLE	
        int config_joint_count = buf.ReadUInt16();

        Vector3[] config_anchors = new Vector3[config_joint_count];
        Vector3[] config_axiss = new Vector3[config_joint_count];
        Vector3[] config_secaxiss = new Vector3[config_joint_count];

        int[] config_from_index = new int[config_joint_count];
        int[] config_to_index = new int[config_joint_count];
        int[] config_component_index = new int[config_joint_count];

        ConfigurableJointMotion[] config_xmotions = new ConfigurableJointMotion[config_joint_count];
        ConfigurableJointMotion[] config_ymotions = new ConfigurableJointMotion[config_joint_count];
        ConfigurableJointMotion[] config_zmotions = new ConfigurableJointMotion[config_joint_count];
        ConfigurableJointMotion[] config_angxmotions = new ConfigurableJointMotion[config_joint_count];
        ConfigurableJointMotion[] config_angymotions = new ConfigurableJointMotion[config_joint_count];
        ConfigurableJointMotion[] config_angzmotions = new ConfigurableJointMotion[config_joint_count];
        
        SoftJointLimit[] config_linearlimit = new SoftJointLimit[config_joint_count];
        SoftJointLimit[] config_lowangularxlimits = new SoftJointLimit[config_joint_count];
        SoftJointLimit[] config_highangularxlimits = new SoftJointLimit[config_joint_count];
        SoftJointLimit[] config_angularylimits = new SoftJointLimit[config_joint_count];
        SoftJointLimit[] config_angularzlimits = new SoftJointLimit[config_joint_count];

        Vector3[] config_targetpositions = new Vector3[config_joint_count];
        Vector3[] config_targetvelocitys = new Vector3[config_joint_count];

        JointDrive[] config_xdrives = new JointDrive[config_joint_count];
        JointDrive[] config_ydrives = new JointDrive[config_joint_count];
        JointDrive[] config_zdrives = new JointDrive[config_joint_count];

        Quaternion[] config_targetrotations = new Quaternion[config_joint_count];
        Vector3[] config_targetangvelocities = new Vector3[config_joint_count];
        RotationDriveMode[] config_rotationdrivemodes = new RotationDriveMode[config_joint_count];

        JointDrive[] config_angularxdrives = new JointDrive[config_joint_count];
        JointDrive[] config_angularyzdrives = new JointDrive[config_joint_count];
        JointDrive[] config_slerpdrives = new JointDrive[config_joint_count];
        JointProjectionMode[] config_projectionmodes = new JointProjectionMode[config_joint_count];

        // Configurable joints use the same triple header, then about twenty per-field arrays. The
        // order of reads below must match the writer field for field, or every later value shifts.
        for (int i = 0; i < config_joint_count; i++)
        {
            config_from_index[i] = buf.ReadUInt16();
            config_to_index[i] = buf.ReadUInt16();
            config_component_index[i] = buf.ReadUInt16();
        }

        ReadVector3Array16bit(config_anchors, buf);
        ReadVector3Array16bit(config_axiss, buf);
        ReadVector3Array16bit(config_secaxiss, buf);

        ReadJointMotionArrayBytes(config_xmotions, buf);
        ReadJointMotionArrayBytes(config_ymotions, buf);
        ReadJointMotionArrayBytes(config_zmotions, buf);
        ReadJointMotionArrayBytes(config_angxmotions, buf);
        ReadJointMotionArrayBytes(config_angymotions, buf);
        ReadJointMotionArrayBytes(config_angzmotions, buf);

        ReadSoftJointLimitsArrayBytes(config_linearlimit, buf);
        ReadSoftJointLimitsArrayBytes(config_lowangularxlimits, buf);
        ReadSoftJointLimitsArrayBytes(config_highangularxlimits, buf);
        ReadSoftJointLimitsArrayBytes(config_angularylimits, buf);
        ReadSoftJointLimitsArrayBytes(config_angularzlimits, buf);

        ReadVector3Array16bit(config_targetpositions, buf);
        ReadVector3Array16bit(config_targetvelocitys, buf);

        ReadJointDriveArrayBytes(config_xdrives, buf);
        ReadJointDriveArrayBytes(config_ydrives, buf);
        ReadJointDriveArrayBytes(config_zdrives, buf);

        // Target rotations are stored as full floats (see ReadQuaternionArray16bit), unlike the
        // quantized vectors around them.
        ReadQuaternionArray16bit(config_targetrotations, buf);
        ReadVector3Array16bit(config_targetangvelocities, buf);
        ReadRotationDriveModeArrayBytes(config_rotationdrivemodes, buf);

        ReadJointDriveArrayBytes(config_angularxdrives, buf);
        ReadJointDriveArrayBytes(config_angularyzdrives, buf);
        ReadJointDriveArrayBytes(config_slerpdrives, buf);

        ReadProjectionModeArrayBytes(config_projectionmodes, buf);

        for (int i = 0; i < config_joint_count; i++)
        {
            ConfigurableJoint config_joint = bodie_list[config_from_index[i]].bodie.gameObject.AddComponent<ConfigurableJoint>();
            config_joint.anchor = config_anchors[i];
            config_joint.axis = config_axiss[i];
            config_joint.secondaryAxis = config_secaxiss[i];

            config_joint.connectedBody = bodie_list[config_to_index[i]].bodie.rigidbody;

            config_joint.xMotion = config_xmotions[i];
            config_joint.yMotion = config_ymotions[i];
            config_joint.zMotion = config_zmotions[i];
            config_joint.angularXMotion = config_angxmotions[i];
            config_joint.angularYMotion = config_angymotions[i];
            config_joint.angularZMotion = config_angzmotions[i];

            config_joint.linearLimit = config_linearlimit[i];
            config_joint.lowAngularXLimit = config_lowangularxlimits[i];
            config_joint.highAngularXLimit = config_highangularxlimits[i];
            config_joint.angularYLimit = config_angularylimits[i];
            config_joint.angularZLimit = config_angularzlimits[i];

            config_joint.targetPosition = config_targetpositions[i];
            config_joint.targetVelocity = config_targetvelocitys[i];

            config_joint.xDrive = config_xdrives[i];
            config_joint.yDrive = config_ydrives[i];
            config_joint.zDrive = config_zdrives[i];

            config_joint.targetRotation = config_targetrotations[i];
            config_joint.targetAngularVelocity = config_targetangvelocities[i];
            config_joint.rotationDriveMode = config_rotationdrivemodes[i];

            config_joint.angularXDrive = config_angularxdrives[i];
            config_joint.angularYZDrive = config_angularyzdrives[i];
            config_joint.slerpDrive = config_slerpdrives[i];
            config_joint.projectionMode = config_projectionmodes[i];

            if (config_component_index[i] != -1 && config_component_index[i] != ushort.MaxValue)
            {
                all_comps[config_component_index[i]].SendMessage("JointEnlist", config_joint);
            }
            else
                Debug.Log("config compo index = -1");
        }

        yield return new WaitForEndOfFrame();

        progress = 0.38f;
        workshop_scr.SetProgress(progress);

        buf.Close();

        // Every component gets the whole body array; this happens only after all joints exist.
        foreach (Transform com in all_comps)
            com.SendMessage("SetBodies", bodie_list.ToArray());


        //VISUAL-ANALYSIS, PREPARE SELECTORS
        workshop_component[] ws_components = main_container.GetComponentsInChildren<workshop_component>();
        foreach (workshop_component ws_c in ws_components)
        {
            // Only components with an HBname get a selector, which matches what
            // RefreshSettingsPanel accepts.
            if (ws_c.GetValue("HBname") != string.Empty)
            {
                Transform new_component_selector = Instantiate(component_selector, Vector3.zero, Quaternion.identity) as Transform;
                new_component_selector.parent = ws_c.transform;
                new_component_selector.localPosition = Vector3.zero;
                new_component_selector.localEulerAngles = Vector3.zero;
                if (ws_c.GetValue("filename") != string.Empty)
                {
                    // The component's visible child is named "<filename>(Clone)". Its mesh and
                    // colliders are copied so the selector has the same shape to click. When there
                    // is no mesh filter or no filename, a default sphere collider is used.
                    MeshFilter component_selector_meshfilter = ws_c.transform.Find(ws_c.GetValue("filename") + "(Clone)").GetComponent<MeshFilter>();

                    if (component_selector_meshfilter != null)
                    {
                        new_component_selector.GetComponent<MeshFilter>().mesh = component_selector_meshfilter.mesh;

                        if (component_selector_meshfilter.transform.GetComponent<BoxCollider>() != null)
                        {
                            BoxCollider nb_c = new_component_selector.gameObject.AddComponent<BoxCollider>();
                            nb_c.center = component_selector_meshfilter.transform.GetComponent<BoxCollider>().center;
                            nb_c.size = component_selector_meshfilter.transform.GetComponent<BoxCollider>().size;
                        }
                        if (component_selector_meshfilter.transform.GetComponent<SphereCollider>() != null)
                        {
                            SphereCollider ns_c = new_component_selector.gameObject.AddComponent<SphereCollider>();
                            ns_c.radius = component_selector_meshfilter.transform.GetComponent<SphereCollider>().radius;
                            ns_c.center = component_selector_meshfilter.transform.GetComponent<SphereCollider>().center;
                        }
                        if (component_selector_meshfilter.transform.GetComponent<CapsuleCollider>() != null)
                        {
                            CapsuleCollider Acp_c = component_selector_meshfilter.transform.GetComponent<CapsuleCollider>();
                            CapsuleCollider cp_c = new_component_selector.gameObject.AddComponent<CapsuleCollider>();
                            cp_c.center = Acp_c.center;
                            cp_c.direction = Acp_c.direction;
                            cp_c.height = Acp_c.height;
                            cp_c.radius = Acp_c.radius;
                        }
                        if (component_selector_meshfilter.transform.GetComponent<MeshCollider>() != null)
                        {
                            MeshCollider Am_c = component_selector_meshfilter.transform.GetComponent<MeshCollider>();
                            MeshCollider m_c = new_component_selector.gameObject.AddComponent<MeshCollider>();
                            // Only the convex flag is copied. The MeshCollider takes its mesh from
                            // the selector's MeshFilter, which was set just above.
                            m_c.convex = Am_c.convex;
                        }
                    }
                    else
                    {
                        new_component_selector.gameObject.AddComponent<SphereCollider>();
                    }
                }
                else
                {
                    new_component_selector.gameObject.AddComponent<SphereCollider>();
                }
            }
        }

        yield return new WaitForEndOfFrame();

        progress = 0.4f;
        workshop_scr.SetProgress(progress);

        yield return new WaitForEndOfFrame();

        progress = 0.6f;
        workshop_scr.SetProgress(progress);

        // A first load with no loadout file saves the current values first, so LoadLoadout always
        // has a file to read.
        if (!File.Exists(asset_loadout_url + "loadout.txt"))
            SaveLoadout();
        LoadLoadout(); 

        yield return new WaitForEndOfFrame();

        workshop_scr.EndProgressBar();
    }

    /// <summary>
    /// Sets obj and every descendant directly, depth first. InitiateLinking and EndLinkingComponent
    /// use it to hide and show component selectors.
    /// </summary>
    void SetActiveRecursively(GameObject obj, bool bl)
    {
        obj.SetActive(bl);
        foreach(Transform t in obj.transform)
        {
            SetActiveRecursively(t.gameObject, bl);
        }
    }
}

/*
 * Drives a non-player character who, based on progress flags in the shared persistant object,
 * offers the player one of three conversations through an action button. The flags are read in
 * Init to set state. When the player triggers the button, ExecuteAction starts the matching
 * coroutine. That coroutine locks the player and camera into a cinematic and shows subtitle lines
 * through Say and StopSay, each advanced by pressing and releasing X, then restores control and
 * re-adds a button. Outside cinematics, Update turns the head toward the player and sends the nav
 * agent through WalkTo to a random node every 15 to 75 seconds. The tutorial conversation also
 * copies vehicle files from streaming assets into persistent data, records fast-travel data and
 * loads another level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class danny_controler : MonoBehaviour
{
    /// <summary>
    /// Init sets this from the pers flags, and DoDialoge moves it from 0 to 1 once its last line is
    /// done; ExecuteAction branches on it.
    /// </summary>
    public int state;  // 0 do dialoge, 1 tutorial, 2 do random dialoge
    public Animator anim;
    /// <summary>
    /// Shown only while a conversation runs; every conversation coroutine activates it at the start
    /// and deactivates it at the end.
    /// </summary>
    public Transform tasja;
    public Transform danvan_spawnpoint;
    /// <summary>
    /// Every conversation points the cinematic camera here first; DoDialoge switches to
    /// dialoge_camera_target3 while the ride is being talked about and then back.
    /// </summary>
    public Transform dialoge_camera_target;
    public Transform dialoge_camera_target2;
    public Transform dialoge_camera_target3;
    /// <summary>
    /// Wander targets; Init and Update pick an index as Floor(Random.value * nodes.Length), and
    /// WalkToNet indexes it directly.
    /// </summary>
    public Transform[] nodes;
    public AudioClip danny_action_sound;

    /// <summary>
    /// Stopped at the start of each conversation so Danny stays in place; WalkTo and GoSit give it
    /// new destinations.
    /// </summary>
    public NavMeshAgent navigator;
    public Transform chair;
    /// <summary>
    /// Fed every frame to the animator's Sit bool; SitDown and Standup change it, each after a 3
    /// second delay.
    /// </summary>
    public bool seated;
    public Vector3 look_position = Vector3.zero;


    /// <summary>
    /// A Time.time value in seconds; once it passes, Update starts the next wander and reschedules
    /// 15 to 75 seconds ahead.
    /// </summary>
    public float last_move_time;
    /// <summary>
    /// Position from the previous Update, used to turn per-frame movement into the animator's Speed
    /// value.
    /// </summary>
    public Vector3 pre_pos;
    /// <summary>
    /// Node for the next wander, chosen in advance; DoTutorial walks to it and then advances it by
    /// one.
    /// </summary>
    public int node_index;
    /// <summary>
    /// While true, Update skips looking and wandering and forces the look weight to zero.
    /// </summary>
    public bool in_scinematic;
    /// <summary>
    /// Head look-at weight, kept between 0 and 0.8 by Update.
    /// </summary>
    public float look_fac;
    public float last_look_time;

    private eInput input;
    private persistant pers;
    private Transform player;
    private Transform menu_camera;
    /// <summary>
    /// Most recent random dialogue index first, trimmed to four entries, so DoRandomDialoge avoids
    /// repeating a recent topic.
    /// </summary>
    private List<int> pre_dialoge_indexes = new List<int>();

    // Use this for initialization
    void Start()
    {
        // Init runs as a coroutine so it can wait until the end of the first frame before spawning
        // the vehicle.
        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        pre_pos = transform.position;
        // Example: Random.value 0.5 schedules the first wander 0.5 * 60 + 15 = 45 seconds from
        // now.
        last_move_time = Time.time + Random.value * 60.0f + 15.0f;
        // Example: with 4 nodes and Random.value 0.6 the index is Floor(2.4) = 2.
        node_index = (int)Mathf.Floor(Random.value * nodes.Length);
        // get reference for input
        pers = GameObject.FindGameObjectWithTag("persistant").GetComponent<persistant>();
        input = pers.gameObject.GetComponent<eInput>();

        // Without a Player-tagged object, player and menu_camera stay null, state keeps its
        // inspector value and no button is added; Update then looks at the main camera instead.
        if (GameObject.FindGameObjectWithTag("Player") != null)
        {
            player = GameObject.FindGameObjectWithTag("Player").transform;
            menu_camera = player.GetComponent<player_controler>().menu_camera;
            // The tutorial flag is checked first, so state 2 wins even when the dialogue flag is
            // also set.
            if (pers.finished_danny_tutorial)
                state = 2;
            else if(pers.finished_danny_dialoge)
                state = 1;
            else
                state = 0;

            // State 0 gets no button here; only states 1 and 2 register one, each with its own
            // label.
            if (state == 1)
                player.GetComponent<player_controler>().AddActionButton("Fix Danny's ride", transform, danny_action_sound);
            if(state == 2)
                player.GetComponent<player_controler>().AddActionButton("Talk", transform, danny_action_sound);
        }
        // Resuming after the end of the frame means every Start in the scene has already run
        // before the vehicle is spawned.
        yield return new WaitForEndOfFrame();
        if (player != null && state == 0) // when starting tutorial spawn a car
        {
            // 100000000 seconds puts the next wander far beyond any play session, so Update never
            // starts one.
            last_move_time = 100000000.0f; // stay at hammock
            SpawnDanvan();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!in_scinematic)
        {
            if (player != null)
            {
                // Looks at a point 1.8 units above the player's origin. Within 10 units the weight
                // eases toward (1 - d / 10) * 0.8 at 1 unit per second; for example d = 5 gives a
                // target of 0.4. Beyond 10 units the weight is left unchanged.
                look_position = player.position + Vector3.up * 1.8f;
                if (Vector3.Distance(transform.position, look_position) < 10.0f)
                    look_fac = Mathf.MoveTowards(look_fac, (1.0f - Vector3.Distance(transform.position, look_position) / 10.0f) * 0.8f, Time.deltaTime);
            }
            else
            {
                // Without a player, Danny looks at the main camera and the weight eases up to the
                // 0.8 maximum.
                look_position = Camera.main.transform.position;
                look_fac = Mathf.MoveTowards(look_fac, 0.8f, Time.deltaTime);
            }
            // Walks to the node chosen earlier, then picks the next node and schedules the
            // following wander 15 to 75 seconds out.
            if (Time.time > last_move_time)
            {
                StartCoroutine(WalkTo(nodes[node_index].position));
                node_index =(int) Mathf.Floor(Random.value * nodes.Length);
                last_move_time = Time.time + Random.value * 60.0f + 15.0f;
            }
        }
        else
        {
            // Drops the look weight at once, so the head does not turn toward the player during a
            // cinematic.
            look_fac = 0.0f;
        }

        // The look-at target and weight are set each frame, and cinematics included them with
        // weight 0.
        anim.SetLookAtPosition(look_position);
        anim.SetLookAtWeight(look_fac);

        // Speed is this frame's displacement times 1000; for example a 0.005 unit step gives 5.
        anim.SetFloat("Speed", (Vector3.Distance(pre_pos, transform.position))*1000.0f);
        anim.SetFloat("Direction", 0);
        anim.SetFloat("Run", 0);
        anim.SetBool("Jump", false);
        anim.SetBool("Sit", seated);

        // Saved last, so the next frame's Speed measures only that frame's movement.
        pre_pos = transform.position;
    }

    /// <summary>
    /// Builds a slash-separated path from the root down to trans. Example: root A, child B,
    /// grandchild C. The names list is collected as [C, B, A] and read backwards as "A/", then
    /// "A/B/", then "A/B/C", with no slash after the last name.
    /// </summary>
    string GetTransformPath(Transform trans)
    {
        List<string> names = new List<string>();
        names.Add(trans.gameObject.name); // index zero is last child in path
        Transform parent = trans.parent;
        while (parent != null)
        {
            names.Add(parent.gameObject.name);
            parent = parent.parent;
        }
        string path = string.Empty;
        for (int i = names.Count - 1; i >= 0; i--) // reverse direction,  index zero is root child
        {
            if (i == 0) // executes on last loop
                path += names[i];
            else
                path = path + names[i] + "/";
        }
        names.Clear();
        return path;
    }


    // state 0 for starting dialoge
    // state 1 for tutorial car dialoge
    // state 2 for random dialoge
    public void ExecuteAction()
    {
        // These are separate ifs, but each coroutine changes state only after it has yielded, so
        // one call starts exactly one conversation.
        if (state == 0)
        {
            StartCoroutine(DoDialoge());
        }
        if (state == 1)
        {
            StartCoroutine(DoTutorial());
        }
        if (state == 2)
        {
            StartCoroutine(DoRandomDialoge());
        }
    }
    
    /// <summary>
    /// Allows 1 second plus 0.09 seconds per character; a 20 character line gives 2.8 seconds.
    /// </summary>
    float EstimateDialogeTime(string text)
    {
        return 1.0f + text.Length * 0.09f;
    }

    IEnumerator DoDialoge()
    {
        float yield_time = 0.0f;

        // start scinematic
        in_scinematic = true;
        // The button is removed first so the conversation cannot be started again while it runs;
        // it is re-added at the end.
        player.GetComponent<player_controler>().RemoveActionButton(transform);
        player.GetComponent<player_controler>().IntoScinematic();
        player_cam_controler cam_script = Camera.main.GetComponent<player_cam_controler>();
        
        cam_script.scinematic_target = dialoge_camera_target;
        cam_script.SwitchToView("scinematic");
        tasja.gameObject.SetActive(true);

        // Halts any wander in progress so Danny stays where the camera targets expect him.
        navigator.Stop();

        // Waits for the X press that started the action to be released; otherwise that same press
        // would skip the first line at once.
        while (input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();

        // Each line follows the same pattern: show the text, wait for an X press, hide it, pause
        // 0.2 seconds, then wait for release. One press therefore advances exactly one line.
        Say("Tasja glad to see you're back safe");
        while (!input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();
        
        StopSay();
        yield return new WaitForSeconds(0.2f);
        while (input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();

        Say("I really need your help on someting");
        while (!input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();
        
        StopSay();
        yield return new WaitForSeconds(0.2f);
        while (input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();

        // Switches the camera to the third target for the lines about the ride; it goes back to
        // the first target before the closing request.
        cam_script.scinematic_target = dialoge_camera_target3;
        Say("See that ride I'm working on?");
        while (!input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();
        
        StopSay();
        yield return new WaitForSeconds(0.2f);
        while (input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();

        Say("I've been polishing it for a long time now");
        while (!input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();
        
        StopSay();
        yield return new WaitForSeconds(0.2f);
        while (input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();

        Say("I call it the Danvan yeah!");
        while (!input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();
        
        StopSay();
        yield return new WaitForSeconds(0.2f);
        while (input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();

        Say("But Danvan can't drive without engine");
        while (!input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();
        
        StopSay();
        yield return new WaitForSeconds(0.2f);
        while (input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();

        cam_script.scinematic_target = dialoge_camera_target;
        Say("Will you install one for me Tasja?");
        while (!input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();
        
        StopSay();
        yield return new WaitForSeconds(0.2f);
        Say("I understand if you are busy right now");
        while (!input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();

        StopSay();
        yield return new WaitForSeconds(0.2f);
        while (input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();

        // end scinematic
        in_scinematic = false;
        // Tasja is hidden and the flag is cleared before the state change, so Update resumes
        // looking and wandering at once.
        tasja.gameObject.SetActive(false);

        // Advancing state and saving the pers flag here makes the next ExecuteAction, and a later
        // Init, pick the tutorial.
        state = 1; // go to tutorial dialoge
        pers.finished_danny_dialoge = true;
        cam_script.SwitchToView("fps-player");
        StopSay();
        player.GetComponent<player_controler>().OutOfScinematic();
        // The tutorial button appears only 10 seconds after control returns to the player.
        yield return new WaitForSeconds(10.0f);
        player.GetComponent<player_controler>().AddActionButton("Fix Danny's ride", transform, danny_action_sound);
    }

    IEnumerator DoTutorial()
    {
        float yield_time = 0.0f;

        // start scinematic
        in_scinematic = true;
        player.GetComponent<player_controler>().RemoveActionButton(transform);
        player.GetComponent<player_controler>().IntoScinematic();
        player_cam_controler cam_script = Camera.main.GetComponent<player_cam_controler>();

        cam_script.scinematic_target = dialoge_camera_target;
        cam_script.SwitchToView("scinematic");
        tasja.gameObject.SetActive(true);

        navigator.Stop();

        while (input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();

        Say("I knew you would help me out");

        while (!input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();
        
        StopSay();
        yield return new WaitForSeconds(0.2f);
        while (input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();

        cam_script.scinematic_target = dialoge_camera_target;
        Say("Let's get started!");
        // Starts Danny walking to the pre-chosen node; the index then advances by one instead of
        // being picked at random.
        StartCoroutine(WalkTo(nodes[node_index].position));
        node_index++;
        while (!input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();

        StopSay();
        yield return new WaitForSeconds(0.2f);

        while (input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();

        StopSay();
        // The vehicle files must be in persistent data before the next level loads and looks for
        // the vehicle by name.
        CopyDanvan();
        pers.current_vehiclename = "Danvan";

        // Marks the tutorial as in progress and not finished, for whatever code reads these pers
        // flags after the level change.
        pers.on_danny_tutorial = true;
        pers.finished_danny_tutorial = false;

        // Frees and shows the cursor before the loading screen opens.
        Screen.lockCursor = false;
        Screen.showCursor = true;

        // Records the current level and the player's position in pers before leaving the level.
        pers.fast_traveled = true;
        pers.fast_travel_level = Application.loadedLevelName;
        pers.fast_travel_pos = player.position;
        player.GetComponent<player_controler>().menu_camera.GetComponent<worldmenu_controler>().OpenLoadScreen();

        // Waits 3 seconds; in a networked session it then also waits until pers reports that no
        // vehicle is still spawning.
        yield return new WaitForSeconds(3.0f);
        while ((Network.isClient || Network.isServer) && pers.IsVehicleSpawning())
            yield return new WaitForEndOfFrame();

        // Vehicles are cleared through pers right before the level switch.
        pers.ClearVehicles();

        Application.LoadLevel("orkshop_hangar");
    }

    void SpawnDanvan()
    {
        // Reads the tutorial vehicle's file from streaming assets and hands its bytes to
        // game_controler on the main camera to spawn at danvan_spawnpoint. File.ReadAllBytes
        // throws if the file is absent.
        string danvan_path = Application.streamingAssetsPath + "/DanvanTutorialCar/Danvan/Vehicles/Danvan.txt"; // in streaming assets
        byte[] data = File.ReadAllBytes(danvan_path);
        Camera.main.GetComponent<game_controler>().SpawnVehicleFromBytes("Danvan", danvan_spawnpoint.transform, data);
    }

    void CopyDanvan()
    {
        string data_folder_path = Application.persistentDataPath + "/"; // can't stream out of strteaming asset folder (starts in webplayer lib so it woud find the wrong car)
        string tasja_folder_path = Application.streamingAssetsPath + "/DanvanTutorialCar/";
        // Each direct subfolder of DanvanTutorialCar is mirrored into persistent data; for example
        // .../DanvanTutorialCar/Danvan becomes persistentDataPath/Danvan/.
        string[] dir_array = Directory.GetDirectories(tasja_folder_path);
        foreach (string car_folder in dir_array)
        {
            // Path.GetFileNameWithoutExtension on a folder path returns its last segment, cut at
            // any final dot.
            Directory.CreateDirectory(data_folder_path + Path.GetFileNameWithoutExtension(car_folder));
            string sub_folder = data_folder_path + Path.GetFileNameWithoutExtension(car_folder) + "/";

            // create sub folders
            Directory.CreateDirectory(sub_folder + "Bodies");
            Directory.CreateDirectory(sub_folder + "BodiesEditable");
            Directory.CreateDirectory(sub_folder + "BodiesEditable/temp");
            Directory.CreateDirectory(sub_folder + "Loadouts");
            Directory.CreateDirectory(sub_folder + "Parts");
            Directory.CreateDirectory(sub_folder + "Vehicles");
            Directory.CreateDirectory(sub_folder + "VehiclesEditable");
            Directory.CreateDirectory(sub_folder + "VehiclesEditable/temp");

            // copy files
            string dest_folder;

            dest_folder = sub_folder + "Bodies";
            // Copies only .txt files, and overwrite is true, so earlier copies are replaced.
            // Directory.GetFiles throws if the source subfolder is missing.
            foreach (string body in Directory.GetFiles(car_folder + "/Bodies", "*.txt"))
                File.Copy(body, Path.Combine(dest_folder, Path.GetFileName(body)), true);

            dest_folder = sub_folder + "BodiesEditable";
            foreach (string body in Directory.GetFiles(car_folder + "/BodiesEditable", "*.txt"))
                File.Copy(body, Path.Combine(dest_folder, Path.GetFileName(body)), true);

            dest_folder = sub_folder + "BodiesEditable/temp";
            foreach (string body in Directory.GetFiles(car_folder + "/BodiesEditable/temp", "*.txt"))
                File.Copy(body, Path.Combine(dest_folder, Path.GetFileName(body)), true);

            dest_folder = sub_folder + "Loadouts";
            foreach (string file in Directory.GetFiles(car_folder + "/Loadouts", "*.txt"))
                File.Copy(file, Path.Combine(dest_folder, Path.GetFileName(file)), true);

            dest_folder = sub_folder + "Parts";
            foreach (string file in Directory.GetFiles(car_folder + "/Parts", "*.txt"))
                File.Copy(file, Path.Combine(dest_folder, Path.GetFileName(file)), true);

            dest_folder = sub_folder + "Vehicles";
            foreach (string file in Directory.GetFiles(car_folder + "/Vehicles", "*.txt"))
                File.Copy(file, Path.Combine(dest_folder, Path.GetFileName(file)), true);
            // Vehicles is the only folder that also receives .png files, in a second pass into the
            // same destination.
            dest_folder = sub_folder + "Vehicles";
            foreach (string file in Directory.GetFiles(car_folder + "/Vehicles", "*.png"))
                File.Copy(file, Path.Combine(dest_folder, Path.GetFileName(file)), true);

            dest_folder = sub_folder + "VehiclesEditable";
            foreach (string body in Directory.GetFiles(car_folder + "/VehiclesEditable", "*.txt"))
                File.Copy(body, Path.Combine(dest_folder, Path.GetFileName(body)), true);

            dest_folder = sub_folder + "VehiclesEditable/temp";
            foreach (string body in Directory.GetFiles(car_folder + "/VehiclesEditable/temp", "*.txt"))
                File.Copy(body, Path.Combine(dest_folder, Path.GetFileName(body)), true);


        }
    }


    IEnumerator DoRandomDialoge()
    {
        float yield_time = 0.0f;

        // start scinematic
        in_scinematic = true;
        player.GetComponent<player_controler>().RemoveActionButton(transform);
        player.GetComponent<player_controler>().IntoScinematic();
        player_cam_controler cam_script = Camera.main.GetComponent<player_cam_controler>();

        cam_script.scinematic_target = dialoge_camera_target;
        cam_script.SwitchToView("scinematic");
        tasja.gameObject.SetActive(true);

        navigator.Stop();

        // Draws a topic from 0 to 12 and redraws while it is in the recent list. Since at most 4
        // of the 13 topics are excluded, the loop ends quickly.
        int random_index = (int)Mathf.Floor(Random.value * 13);
        while (pre_dialoge_indexes.Contains(random_index))
            random_index = (int)Mathf.Floor(Random.value * 13);
        // The newest index is inserted at the front and the oldest dropped past four. Example: [3,
        // 7, 1, 9] plus a pick of 5 becomes [5, 3, 7, 1, 9], then [5, 3, 7, 1].
        pre_dialoge_indexes.Insert(0, random_index);
        if (pre_dialoge_indexes.Count > 4)
            pre_dialoge_indexes.RemoveAt(pre_dialoge_indexes.Count - 1);

        // Waits for release of the X press that opened the conversation, so it does not skip the
        // first line.
        while (input.GetButton(eButton.X))
            yield return new WaitForEndOfFrame();

        // Every case uses the same show, press, hide, pause, release pattern; the cases differ
        // only in the lines and how many there are.
        switch (random_index)
        {
            case 0:
                Say("Remeber when we had that airplane?");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();


                Say("I now know why it crashed");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();


                Say("You see, the main wings needed to be more in front of the gravity point");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("The more weight, the more lift needs to be generated on the front");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                break;

            case 1:
                Say("Do you feel tired Tasja?");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("You can always take a nap in the hammock you know");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                break;

            case 2:
                Say("AAAH, the dome...");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("My home");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("Hehe");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                break;

            case 3:
                Say("Do you want some education Tasja?");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("I know a thing or two about cars you know");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("They are pritty simple to build actually");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("Just bring your gravity point as close to the ground as you can");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("You can also put some space between your wheels so you don't roll over");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                break;

            case 4:
                Say("Helicopters!!!");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("Those damned things are tough to balance");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("I tried once");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("I failed");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("You'll have to tweak the roll and pitch offsets");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("Don't forget to tweak your tail rotor force to perfection");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("Then maybe you can fly a helicopter!");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();


                break;

            case 5:
                Say("Stop bugging me Tasja!");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                break;
            
            case 6:
                Say("Built someting new recently?");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                break;

            case 7:
                Say("Stay inside the valley Tasja");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("It dangerous outside");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                break;

            case 8:
                Say("Do you really want to talk again?");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("Let me be Tasja");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                break;

            case 9:
                Say("Nice weather isn't it");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("Now stop bothering me");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                break;

            case 10:
                Say("Have you ever skipped a stone on water Tasja?");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("I recently looked into the physics of skipping a stone on water");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("Turns out that the optimal skip angle is 20 degress");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                break;

            case 11:
                Say("Thanks for fixen the Danvan Tasja!");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                break;

            case 12:
                Say("Did you know hovercrafts can float on water?");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("I shure didn't");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("Maybe you should give it a try");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                Say("Be sure to place enough cussion nodes though!");
                while (!input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();
                StopSay();
                yield return new WaitForSeconds(0.2f);
                while (input.GetButton(eButton.X))
                    yield return new WaitForEndOfFrame();

                break;
        }


        // Camera, subtitles, player control and Tasja are restored; the Talk button returns 3
        // seconds later.
        cam_script.SwitchToView("fps-player");
        StopSay();
        player.GetComponent<player_controler>().OutOfScinematic();
        in_scinematic = false;
        tasja.gameObject.SetActive(false);
        yield return new WaitForSeconds(3.0f);
        player.GetComponent<player_controler>().AddActionButton("Talk", transform, danny_action_sound);
    }


    /// <summary>
    /// Clears seated, and so the animator's Sit bool, 3 seconds after the coroutine starts.
    /// </summary>
    IEnumerator Standup()
    {
        yield return new WaitForSeconds(3.0f);
        seated = false;
    }

    /// <summary>
    /// Sets seated 3 seconds after being started; GoSit starts it once Danny is near the chair.
    /// </summary>
    IEnumerator SitDown()
    {
        yield return new WaitForSeconds(3.0f);
        seated = true;
    }

    /// <summary>
    /// Takes the node index as text, so "2" walks to nodes[2]; int.Parse throws on text that is not
    /// a number.
    /// </summary>
    public void WalkToNet( string i)
    {
        int node = int.Parse(i);
        StartCoroutine(WalkTo(nodes[node].position));

    }




    /// <summary>
    /// When seated, this starts Standup and polls once a second until seated clears, so the
    /// destination is set roughly 3 to 4 seconds later. Otherwise the destination is set at once.
    /// </summary>
    public IEnumerator WalkTo(Vector3 to_point)
    {
        if (seated)
        {
            StartCoroutine(Standup());
            while(seated)
                yield return new WaitForSeconds(1.0f);
        }
        navigator.SetDestination(to_point);
    }


    /// <summary>
    /// Does nothing when already seated. It checks once a second until Danny is within 2 units of
    /// the chair, then SitDown flips seated 3 seconds after that.
    /// </summary>
    public IEnumerator GoSit()
    {
        if (seated)
            yield break;
        navigator.SetDestination(chair.position);
        while (Vector3.Distance(transform.position, chair.position) > 2.0f)
            yield return new WaitForSeconds(1.0f);
        StartCoroutine(SitDown());
    }

    /// <summary>
    /// Needs menu_camera, which Init sets only when a player exists. The panel is sent Play with
    /// false here and with true in StopSay. The skip hint shows X's keyboard key wrapped in NGUI
    /// colour markup, [ffdd00] to open and [-] to close.
    /// </summary>
    public void Say(string text)
    {
        menu_camera.Find("BottomGUI/SubtitlePanel").SendMessage("Play", false);
        menu_camera.Find("BottomGUI/SubtitlePanel/Label").GetComponent<UILabel>().text = text;
        menu_camera.Find("BottomGUI/SubtitlePanel/skipindicator").GetComponent<UILabel>().text = "Next [ffdd00]" + input.buttons[eButton.X].keyboard_key.ToString() + "[-]";
    }

    public void StopSay()
    {
        // Only sends Play with true to the subtitle panel; the label text set by Say is left in
        // place.
        menu_camera.Find("BottomGUI/SubtitlePanel").SendMessage("Play", true);
    }
}

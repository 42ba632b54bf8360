using System;
using System.IO;
using UnityEngine;
using System.Text;

/// <summary>
/// Holds one remappable input binding, either a button or an axis, with settings for keyboard and
/// joystick and a byte format for saving and loading them. For axes, three sources are combined
/// into axis_value: a key-driven ramp, a keyboard axis reading and a joystick axis reading.
/// </summary>
public class eInputButton
{
    public string name = "none";
    public bool is_axis = false;

    public bool keyboard_key_locked = false;
    public bool joystick_key_locked = false;
    public bool keyboard_axis_via_keys = true;
    public bool joystick_axis_via_keys = false;
    /// <summary>
    /// Runtime values are marked NonSerialized and are never written by WriteButtonToBytes, so they
    /// start at zero after loading.
    /// </summary>
    [NonSerialized]
    public float axis_value;
    public bool keyboard_axis_invert = false;
    public bool joystick_axis_invert = false;

    [NonSerialized]
    public float keyboard_axis_value = 0;
    [NonSerialized]
    public float joystick_axis_value = 0;
    [NonSerialized]
    public float keys_axis_value = 0;

    public string keyboard_key = "none";
    public string joystick_key = "none";

    public string keyboard_axis_left_key = "none";
    public string keyboard_axis_right_key = "none";
    public string keyboard_axis = "none";
    public string joystick_axis_left_key = "none";
    public string joystick_axis_right_key = "none";
    public string joystick_axis = "none";

    public float axis_gravity = 3.0f;
    public float axis_dead = 0.05f;
    public float axis_sensitivity = 3.0f;

    /// <summary>
    /// Moves the key-driven value toward zero by at most axis_gravity * deltaTime without passing
    /// zero, then snaps it to zero inside the dead zone. With the value at 0.5, gravity 3 and
    /// deltaTime 0.1, it goes to 0.2 and then to 0.
    /// </summary>
    public void ReleaseAxis()
    {
        if (keys_axis_value > 0)
            keys_axis_value -= Mathf.Min(keys_axis_value, axis_gravity * Time.deltaTime);
        else
            keys_axis_value += Mathf.Min(Mathf.Abs(keys_axis_value), axis_gravity * Time.deltaTime);
        keys_axis_value = Mathf.Clamp(keys_axis_value, -1, 1);
        if (Mathf.Abs(keys_axis_value) < axis_dead)
            keys_axis_value = 0;

        // Combining step shared by the axis methods: start from the key value, negated if
        // keyboard_axis_invert is set, then take the keyboard and then the joystick reading if its
        // magnitude is strictly larger. On a tie the earlier source wins.
        axis_value = keys_axis_value;
        if (keyboard_axis_invert)
            axis_value = -axis_value;
        if (Mathf.Abs(keyboard_axis_value) > Mathf.Abs(axis_value))
            axis_value = keyboard_axis_value;
        if (Mathf.Abs(joystick_axis_value) > Mathf.Abs(axis_value))
            axis_value = joystick_axis_value;
    }

    /// <summary>
    /// Ramps the key value up by axis_sensitivity * deltaTime, capped at 1. At sensitivity 3 and 60
    /// frames per second this adds 0.05 per frame, so it reaches 1 in 20 frames. No dead zone is
    /// applied here.
    /// </summary>
    public void UpAxis()
    {
        keys_axis_value += axis_sensitivity * Time.deltaTime;
        keys_axis_value = Mathf.Clamp(keys_axis_value, -1, 1);

        axis_value = keys_axis_value;
        if (keyboard_axis_invert)
            axis_value = -axis_value;
        if (Mathf.Abs(keyboard_axis_value) > Mathf.Abs(axis_value))
            axis_value = keyboard_axis_value;
        if (Mathf.Abs(joystick_axis_value) > Mathf.Abs(axis_value))
            axis_value = joystick_axis_value;
    }

    /// <summary>
    /// Mirror of UpAxis: ramps down toward -1 at the same rate.
    /// </summary>
    public void DownAxis()
    {
        keys_axis_value -= axis_sensitivity * Time.deltaTime;
        keys_axis_value = Mathf.Clamp(keys_axis_value, -1, 1);

        axis_value = keys_axis_value;
        if (keyboard_axis_invert)
            axis_value = -axis_value;
        if (Mathf.Abs(keyboard_axis_value) > Mathf.Abs(axis_value))
            axis_value = keyboard_axis_value;
        if (Mathf.Abs(joystick_axis_value) > Mathf.Abs(axis_value))
            axis_value = joystick_axis_value;
    }

    /// <summary>
    /// The keyboard reading is stored already negated when inversion is on. The combination below
    /// still takes the key value's sign from keyboard_axis_invert.
    /// </summary>
    public void SetAxisKeyboard(float axis_input)
    {
        keyboard_axis_value = axis_input;
        if (keyboard_axis_invert)
            keyboard_axis_value = -keyboard_axis_value;

        axis_value = keys_axis_value;
        if (keyboard_axis_invert)
            axis_value = -axis_value;
        if (Mathf.Abs(keyboard_axis_value) > Mathf.Abs(axis_value))
            axis_value = keyboard_axis_value;
        if (Mathf.Abs(joystick_axis_value) > Mathf.Abs(axis_value))
            axis_value = joystick_axis_value;
    }

    /// <summary>
    /// Only the joystick reading uses joystick_axis_invert. The key-driven part of the result is
    /// still signed by keyboard_axis_invert.
    /// </summary>
    public void SetAxisJoystick(float axis_input)
    {
        joystick_axis_value = axis_input;
        if (joystick_axis_invert)
            joystick_axis_value = -joystick_axis_value;

        axis_value = keys_axis_value;
        if (keyboard_axis_invert)
            axis_value = -axis_value;
        if (Mathf.Abs(keyboard_axis_value) > Mathf.Abs(axis_value))
            axis_value = keyboard_axis_value;
        if (Mathf.Abs(joystick_axis_value) > Mathf.Abs(axis_value))
            axis_value = joystick_axis_value;
    }

    /// <summary>
    /// Layout: a ushort entry count of 19, then each entry as text. Bools are written as "True" or
    /// "False", and floats in the current culture's number format. ReadButtonFromBytes depends on
    /// this exact index order, so both methods must change together.
    /// </summary>
    public byte[] WriteButtonToBytes()
    {
        MemoryStream buf = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(buf); 

        ushort count = 19;

        writer.Write(count);

        string[] str_tmp = new string[count];
        str_tmp[0] = name;
        str_tmp[1] = is_axis.ToString();
        str_tmp[2] = keyboard_key_locked.ToString();
        str_tmp[3] = joystick_key_locked.ToString();
        str_tmp[4] = keyboard_axis_via_keys.ToString();
        str_tmp[5] = joystick_axis_via_keys.ToString();
        str_tmp[6] = keyboard_key;
        str_tmp[7] = joystick_key;
        str_tmp[8] = keyboard_axis_left_key;
        str_tmp[9] = keyboard_axis_right_key;
        str_tmp[10] = keyboard_axis;
        str_tmp[11] = joystick_axis_left_key;
        str_tmp[12] = joystick_axis_right_key;
        str_tmp[13] = joystick_axis;
        str_tmp[14] = keyboard_axis_invert.ToString();
        str_tmp[15] = joystick_axis_invert.ToString();
        str_tmp[16] = axis_gravity.ToString();
        str_tmp[17] = axis_dead.ToString();
        str_tmp[18] = axis_sensitivity.ToString();

        WriteStringArrayBytes(str_tmp, writer);

        writer.Close();

        return buf.ToArray();
    }

    /// <summary>
    /// The entry count comes from the data itself. Fewer than 19 entries makes the indexing below
    /// throw. Extra entries are read but ignored. Unparsable bool or float text throws during
    /// parsing, after the earlier fields have already been overwritten.
    /// </summary>
    public void ReadButtonFromBytes(byte[] bytes)
    {
        BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
        int len = reader.ReadUInt16();
        string[] str_tmp = new string[len];

        ReadStringArrayBytes(str_tmp, reader);
        name = str_tmp[0];
        is_axis = bool.Parse(str_tmp[1]);
        keyboard_key_locked = bool.Parse(str_tmp[2]);
        joystick_key_locked = bool.Parse(str_tmp[3]);
        keyboard_axis_via_keys = bool.Parse(str_tmp[4]);
        joystick_axis_via_keys = bool.Parse(str_tmp[5]);
        keyboard_key = str_tmp[6];
        joystick_key = str_tmp[7];
        keyboard_axis_left_key = str_tmp[8];
        keyboard_axis_right_key = str_tmp[9];
        keyboard_axis = str_tmp[10];
        joystick_axis_left_key = str_tmp[11];
        joystick_axis_right_key = str_tmp[12];
        joystick_axis = str_tmp[13];
        keyboard_axis_invert = bool.Parse(str_tmp[14]);
        joystick_axis_invert = bool.Parse(str_tmp[15]);
        axis_gravity = float.Parse(str_tmp[16]);
        axis_dead = float.Parse(str_tmp[17]);
        axis_sensitivity = float.Parse(str_tmp[18]);

        reader.Close();        
    }

    /// <summary>
    /// Each string is written as a ushort byte count followed by its UTF-16 little-endian bytes,
    /// two per character. For example, "none" becomes a count of 8 followed by 8 bytes.
    /// </summary>
    static void WriteStringArrayBytes(string[] arr, BinaryWriter buf)
    {
        foreach (string s in arr)
        {
            byte[] b = Encoding.Unicode.GetBytes(s);
            ushort count = (ushort)b.Length;
            buf.Write(count);
            foreach (byte f in b)
                buf.Write(f);       
        }
    }

    /// <summary>
    /// Fills exactly arr.Length entries, reading each length prefix and then that many bytes. The
    /// caller sizes the array from the stored count, which keeps the reads aligned with the
    /// writer's layout.
    /// </summary>
    static void ReadStringArrayBytes(string[] arr, BinaryReader buf)
    {
        int cnt = arr.Length;
        for (int k = 0; k < cnt; k++)
        {
            int count = buf.ReadUInt16();

            byte[] b = new byte[count];
            for (int i = 0; i < b.Length; i++)
                b[i] = buf.ReadByte();

            arr[k] = Encoding.Unicode.GetString(b);
        }
    }
}

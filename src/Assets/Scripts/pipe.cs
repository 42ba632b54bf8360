/*
 * Builds a tube mesh that follows a chain of placed node objects. Adding a node, adding a
 * connection node or capping the last node each ends by calling GeneratePipe, which rebuilds
 * everything from the current node list. It snaps node positions, turns each node by where it lies
 * relative to the one before it, and samples a centerline as a list of rays with short arcs at the
 * bends. It then sweeps a six-vertex ring along those rays into a fresh mesh on this object's
 * MeshFilter. Only the node list persists between rebuilds, and each node's heading comes from its
 * predecessor's, so one change can reorient every later node.
 */
using UnityEngine;
using System.Collections.Generic;

public class pipe : MonoBehaviour
{
    /// <summary>
    /// Prefab cloned for each placed or connecting node; GeneratePipe reads only its transform.
    /// </summary>
    public Transform node;
    /// <summary>
    /// Prefab cloned for the capped last node and, on each rebuild that reaches the mesh stage, for
    /// the first node.
    /// </summary>
    public Transform end_part;
    /// <summary>
    /// Node transforms in pipe order; all are children of this transform, so their localPosition
    /// values share one space and can be subtracted directly.
    /// </summary>
    List<Transform> nodes = new List<Transform>();
    /// <summary>
    /// Centerline samples: each ray's origin is a ring centre and its direction is the way that
    /// ring faces. Filled and cleared within one GeneratePipe call.
    /// </summary>
    List<Ray> curve = new List<Ray>();
    /// <summary>
    /// Ring offsets before placement, cleared at the start of each sweep, so it holds six entries
    /// per ray from the latest rebuild only.
    /// </summary>
    List<Vector3> points = new List<Vector3>();

    /// <summary>
    /// local_point is expressed in the space of this object's parent. A point behind the last node
    /// and on its axis is refused, since a straight reversal gives the U-turn arc in GeneratePipe
    /// zero width; otherwise a node is created there and the whole pipe is rebuilt.
    /// </summary>
    public void AddNode(Vector3 local_point)
    {
        // Проверка на возможность построить сгиб трубы
        if (nodes.Count > 0)
        {
            // Converts the parent-space point to world space and then into the last node's frame,
            // so z is distance ahead of that node and x is sideways offset. Example: a point 0.5
            // behind and 0.005 sideways gives z = -0.5 and |x| < 0.01, and is refused.
            Vector3 p = nodes[nodes.Count - 1].InverseTransformPoint(transform.parent.TransformPoint(local_point));
            if (p.z < 0 && Mathf.Abs(p.x) < 0.01f)
            {
                // The text goes to whatever component on the main camera handles ShowError; the
                // node list and mesh are left untouched.
                Camera.main.transform.SendMessage("ShowError", "can't make this bend");
                Debug.Log("error: can't make this bend");
                return;
            }
        }
        // Конец проверки
        Transform tr = Instantiate(node, Vector3.zero, transform.rotation) as Transform;
        // Parenting to this object's parent first makes localPosition read local_point in that
        // parent's space; reparenting to the pipe afterwards keeps the world position, so the node
        // becomes a child of the pipe at the requested spot.
        tr.parent = transform.parent;
        tr.localPosition = local_point;
        tr.parent = transform;
        tr.gameObject.name = "ballpoint";
        // childCount counts every child of the pipe, so the start name is given only when the new
        // node is the pipe's sole child.
        if (transform.childCount == 1)
        {
            tr.gameObject.name = "start_node(Clone)";
        }
        // The list, not the hierarchy, drives GeneratePipe, so the node must be added before the
        // rebuild.
        nodes.Add(tr);
        GeneratePipe();
    }

    /// <summary>
    /// Caps the pipe by swapping the last node for an end_part instance at the same position, then
    /// rebuilds. Needs at least one node, since with an empty list the index is -1 and the indexer
    /// throws. If the cap is not the first node, the orienting pass re-rotates it from its
    /// predecessor.
    /// </summary>
    public void EndPipe()
    {
        Transform tr = Instantiate(end_part, nodes[nodes.Count - 1].position, transform.rotation) as Transform;
        tr.parent = transform;
        // Unity defers Destroy to the end of the frame; the list slot is overwritten at once so
        // the rebuild never reads the old node.
        Destroy(nodes[nodes.Count - 1].gameObject);
        nodes[nodes.Count - 1] = tr;
        GeneratePipe();
    }

    // соединить трубу с другой трубой
    public void ConnectWith(Transform connector)
    {
        // Adds a node at a connector's world pose without the bend check AddNode performs; unless
        // it is the first node, the rebuild reorients it from the previous node.
        Transform tr = Instantiate(node, connector.position, connector.rotation) as Transform;
        tr.parent = transform;
        nodes.Add(tr);
        GeneratePipe();
    }
    
    /// <summary>
    /// Needs at least one node, since nodes[0] is read unconditionally, and a MeshFilter on this
    /// object. It runs in four passes: snap, orient, sample the centerline, sweep rings.
    /// </summary>
    public void GeneratePipe()
    {
        // округление позиций узлов до десятых 
        for (int i = 0; i < nodes.Count; i++)
        {
            Vector3 temp = nodes[i].localPosition;
            // Example: 0.26 * 10 = 2.6 rounds to 3, giving 0.3; Mathf.Round sends exact halves to
            // the even integer, so 0.25 becomes 0.2. Whole tenths keep the 0.01 tolerances and the
            // |x * 10| sample counts below predictable.
            temp.x = Mathf.Round(temp.x * 10) / 10f;
            temp.y = Mathf.Round(temp.y * 10) / 10f;
            temp.z = Mathf.Round(temp.z * 10) / 10f;
            nodes[i].localPosition = temp;
        }
        
        // выравнивание маркеров соответственно оси локации
        Transform pivot = nodes[0];
        // Each node first copies its predecessor's world rotation and then turns by 0, 90 or 180
        // degrees, so a change to one node's heading carries down the chain.
        for (int i = 1; i < nodes.Count; i++)
        {
            nodes[i].rotation = pivot.rotation;
            Vector3 point = nodes[i].localPosition - pivot.localPosition;
            
            // Only the pivot's yaw is undone, bringing the offset into the pivot's facing frame
            // where +z is straight ahead and +x is to its right.
            Vector3 e = pivot.localEulerAngles;
            Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, -e.y, 0), Vector3.one);
            point = m.MultiplyVector(point);
            
            // Offsets not clearly ahead flip the node. Example: (0.2, 0, 0) in the pivot frame has
            // z = 0 < 0.01, so the node faces back along the pivot.
            if(point.z < 0.01f)
            {
                nodes[i].Rotate(new Vector3(0, 180, 0), Space.Self);
            }
            else if (point.x < -0.01f && Mathf.Abs(point.x) >= Mathf.Abs(point.z) - 0.01f)
            {
                // Sideways wins ties within 0.01: (-0.3, 0, 0.3) turns the node 90 degrees left,
                // while (-0.1, 0, 0.5) fails both side tests and keeps the pivot's heading.
                nodes[i].Rotate(new Vector3(0, -90, 0), Space.Self);
            }
            else if (point.x > 0.01f && Mathf.Abs(point.x) >= Mathf.Abs(point.z) - 0.01f)
            {
                nodes[i].Rotate(new Vector3(0, 90, 0), Space.Self);
            }
            
            pivot = nodes[i];
        }
        
        
        // заготовка визуального положения отрезков
        curve.Clear();
        // The first ray sits at the pipe's own origin and forward rather than at nodes[0], so the
        // tube always starts at this object's pivot.
        Ray new_pos = new Ray(transform.position, transform.forward);
        curve.Add(new Ray(new_pos.origin, new_pos.direction));
        
        // строим отрезки с учетом сторон на которые смотят узлы
        pivot = nodes[0];
        for (int i = 1; i < nodes.Count; i++)
        {
            // Same frame conversion as the orienting pass, but the pivot now carries its final
            // heading, so each branch below matches how the node was turned there.
            Vector3 point = nodes[i].localPosition - pivot.localPosition;
            
            Vector3 e = pivot.localEulerAngles;
            Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, -e.y, 0), Vector3.one);
            point = m.MultiplyVector(point);
            
            // U-turn branch: the node was flipped to face back, and a half-circle of diameter |x|
            // is sampled starting 0.05 ahead of the pivot.
            if(point.z < 0.01f)
            {
                if (point.x <= 0)
                {
                    // The sample count grows with width: for x = -0.2 it is 3 + 2 * 2 = 7, so j
                    // runs 0 to 6 in steps of 180 / 7, about 25.7 degrees. The division is in
                    // float because Mathf.Abs returns float.
                    for (int j = 0; j < 3 + 2 * (Mathf.Abs(point.x * 10)); j++)
                    {
                        Matrix4x4 s = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 180 / (3 + 2 * (Mathf.Abs(point.x * 10))) * -j, 0), Vector3.one);

                        // The radius vector (-x/2, 0, 0) turns about the centre (x/2, 0, 0); at j
                        // = 0 the sum is zero, so the arc starts at the pivot, and negative angles
                        // swing it forward and then toward negative x.
                        Vector3 p = s.MultiplyVector(new Vector3(-point.x * 0.5f, 0, 0)) + new Vector3(point.x * 0.5f, 0, 0);
                        Vector3 f = s.MultiplyVector(Vector3.forward);

                        Matrix4x4 r = Matrix4x4.TRS(pivot.position, pivot.rotation, Vector3.one);
                        // Arc points are placed in the pivot's world frame, then pushed 0.05 along
                        // its forward, leaving a short straight stub out of the node before the
                        // bend begins.
                        p = r.MultiplyPoint3x4(p) + pivot.forward * 0.05f;
                        f = r.MultiplyVector(f);

                        new_pos.origin = p;
                        new_pos.direction = f;
                        curve.Add(new Ray(new_pos.origin, new_pos.direction));
                    }
                    // End of the half-turn. Example: a node at (-0.2, 0, -0.3) facing back gives
                    // (-0.2, 0, -0.3) + (0, 0, 0.35) = (-0.2, 0, 0.05), the far side of the arc.
                    new_pos.origin = nodes[i].position - nodes[i].forward * (Mathf.Abs(point.z) + 0.05f);
                    new_pos.direction = nodes[i].forward;
                    curve.Add(new Ray(new_pos.origin, new_pos.direction));
                    
                    // When |z| is 0.01 or less the previous ray already lies 0.05 from the node,
                    // and no ray is placed at the node itself.
                    if(Mathf.Abs(point.z) > 0.01f)
                    {
                        new_pos.origin = nodes[i].position;
                        new_pos.direction = nodes[i].forward;
                        curve.Add(new Ray(new_pos.origin, new_pos.direction));
                    }
                }
                else if (point.x > 0)
                { 
                    // Mirror of the left U-turn with positive angles; the previous branch takes
                    // every x up to 0, so this one covers all x above it.
                    for (int j = 0; j < 3 + 2 * (Mathf.Abs(point.x * 10)); j++)
                    {
                        Matrix4x4 s = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 180 / (3 + 2 * (Mathf.Abs(point.x * 10))) * j, 0), Vector3.one);

                        Vector3 p = s.MultiplyVector(new Vector3(-point.x * 0.5f, 0, 0)) + new Vector3(point.x * 0.5f, 0, 0);
                        Vector3 f = s.MultiplyVector(Vector3.forward);

                        Matrix4x4 r = Matrix4x4.TRS(pivot.position, pivot.rotation, Vector3.one);
                        p = r.MultiplyPoint3x4(p) + pivot.forward * 0.05f;
                        f = r.MultiplyVector(f);

                        new_pos.origin = p;
                        new_pos.direction = f;
                        curve.Add(new Ray(new_pos.origin, new_pos.direction));
                    }
                    new_pos.origin = nodes[i].position - nodes[i].forward * (Mathf.Abs(point.z) + 0.05f);
                    new_pos.direction = nodes[i].forward;
                    curve.Add(new Ray(new_pos.origin, new_pos.direction));
                    
                    if(Mathf.Abs(point.z) > 0.01f)
                    {
                        new_pos.origin = nodes[i].position;
                        new_pos.direction = nodes[i].forward;
                        curve.Add(new Ray(new_pos.origin, new_pos.direction));
                    }
                }
            }

            else if (point.x < -0.01f && Mathf.Abs(point.x) >= Mathf.Abs(point.z) - 0.01f && Mathf.Abs(point.x) <= Mathf.Abs(point.z) + 0.01f)
            {
                // Quarter-turn branch when |x| equals |z| within 0.01; the node was turned left.
                // For x = -0.3 the count is 1 + 2 * 3 = 7, stepping 90 / 7, about 12.9 degrees.
                for (int j = 0; j < 1 + 2 * (Mathf.Abs(point.x * 10)); j++)
                {
                    Matrix4x4 s = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 90 / (1 + 2 * (Mathf.Abs(point.x * 10))) * -j, 0), Vector3.one);

                    // The arc has radius |x| - 0.05 about (x + 0.05, 0, 0). For x = -0.3, z = 0.3
                    // a full quarter turn ends at (-0.25, 0, 0.25), or (-0.25, 0, 0.3) after the
                    // 0.05 push.
                    Vector3 p = s.MultiplyVector(new Vector3(-point.x - 0.05f, 0, 0)) + new Vector3(point.x + 0.05f, 0, 0);
                    Vector3 f = s.MultiplyVector(Vector3.forward);

                    Matrix4x4 r = Matrix4x4.TRS(pivot.position, pivot.rotation, Vector3.one);
                    p = r.MultiplyPoint3x4(p) + pivot.forward * 0.05f;
                    f = r.MultiplyVector(f);

                    new_pos.origin = p;
                    new_pos.direction = f;
                    curve.Add(new Ray(new_pos.origin, new_pos.direction));
                }
                
                // The node faces negative x, so stepping back 0.05 along its forward gives (-0.25,
                // 0, 0.3) in that example, joining the arc to the node with a straight stub.
                new_pos.origin = nodes[i].position - nodes[i].forward * 0.05f;
                new_pos.direction = nodes[i].forward;
                curve.Add(new Ray(new_pos.origin, new_pos.direction));

                new_pos.origin = nodes[i].position;
                new_pos.direction = nodes[i].forward;
                curve.Add(new Ray(new_pos.origin, new_pos.direction));
            }
            else if (point.x > 0.01f && Mathf.Abs(point.x) >= Mathf.Abs(point.z) - 0.01f && Mathf.Abs(point.x) <= Mathf.Abs(point.z) + 0.01f)
            {
                // Mirror of the left quarter turn: radius x - 0.05 about (x - 0.05, 0, 0) with
                // positive angles.
                for (int j = 0; j < 1 + 2 * (Mathf.Abs(point.x * 10)); j++)
                {
                    Matrix4x4 s = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 90 / (1 + 2 * (Mathf.Abs(point.x * 10))) * j, 0), Vector3.one);

                    Vector3 p = s.MultiplyVector(new Vector3(-point.x + 0.05f, 0, 0)) + new Vector3(point.x - 0.05f, 0, 0);
                    Vector3 f = s.MultiplyVector(Vector3.forward);

                    Matrix4x4 r = Matrix4x4.TRS(pivot.position, pivot.rotation, Vector3.one);
                    p = r.MultiplyPoint3x4(p) + pivot.forward * 0.05f;
                    f = r.MultiplyVector(f);

                    new_pos.origin = p;
                    new_pos.direction = f;
                    curve.Add(new Ray(new_pos.origin, new_pos.direction));
                }
                
                new_pos.origin = nodes[i].position - nodes[i].forward * 0.05f;
                new_pos.direction = nodes[i].forward;
                curve.Add(new Ray(new_pos.origin, new_pos.direction));

                new_pos.origin = nodes[i].position;
                new_pos.direction = nodes[i].forward;
                curve.Add(new Ray(new_pos.origin, new_pos.direction));
            }
            else if (point.x < -0.01f && Mathf.Abs(point.x) < Mathf.Abs(point.z) - 0.01f)
            {
                // Jog branch: the node lies mostly ahead and kept the pivot's heading. dir runs
                // from the stub end in front of the pivot to the stub end behind the node, and
                // angle is how far the pipe must tilt to follow it.
                Vector3 dir = nodes[i].position - nodes[i].forward * 0.05f - (pivot.position + pivot.forward * 0.05f);
                float angle = Vector3.Angle(pivot.forward, dir);
                
                // The tilt is split into Mathf.Ceil(angle / 30) steps of at most 30 degrees, both
                // ends sampled. Example: offset (-0.1, 0, 0.6) gives dir (-0.1, 0, 0.5), angle
                // about 11.3, one step, two samples. This branch needs |x| > 0.01, so angle is
                // non-zero and the divisor at least 1.
                for (int j = 0; j <= Mathf.Ceil(angle / 30); j++)
                {
                    Matrix4x4 s = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, angle / Mathf.Ceil(angle / 30) * -j, 0), Vector3.one);

                    // A tight arc of radius 0.05 about a centre 0.05 to the pivot's left turns the
                    // pipe onto dir.
                    Vector3 p = s.MultiplyVector(new Vector3(0.05f, 0, 0)) + new Vector3(-0.05f, 0, 0);
                    Vector3 f = s.MultiplyVector(Vector3.forward);

                    Matrix4x4 r = Matrix4x4.TRS(pivot.position, pivot.rotation, Vector3.one);
                    p = r.MultiplyPoint3x4(p) + pivot.forward * 0.05f;
                    f = r.MultiplyVector(f);

                    new_pos.origin = p;
                    new_pos.direction = f;
                    curve.Add(new Ray(new_pos.origin, new_pos.direction));
                }

                // A matching arc in the node's frame about a centre 0.05 to its right, walked from
                // the full angle down to zero so the last sample faces along the node's forward;
                // the straight run along dir is the span between the two arcs' end rings.
                for (int j = (int)Mathf.Ceil(angle / 30); j >= 0; j--)
                {
                    Matrix4x4 s = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, angle / Mathf.Ceil(angle / 30) * -j, 0), Vector3.one);

                    Vector3 p = s.MultiplyVector(new Vector3(-0.05f, 0, 0)) + new Vector3(0.05f, 0, 0);
                    Vector3 f = s.MultiplyVector(Vector3.forward);

                    Matrix4x4 r = Matrix4x4.TRS(nodes[i].position, nodes[i].rotation, Vector3.one);
                    p = r.MultiplyPoint3x4(p) - nodes[i].forward * 0.05f;
                    f = r.MultiplyVector(f);

                    new_pos.origin = p;
                    new_pos.direction = f;
                    curve.Add(new Ray(new_pos.origin, new_pos.direction));
                }

                new_pos.origin = nodes[i].position;
                new_pos.direction = nodes[i].forward;
                curve.Add(new Ray(new_pos.origin, new_pos.direction));
            }
            else if (point.x > 0.01f && Mathf.Abs(point.x) < Mathf.Abs(point.z) - 0.01f)
            {
                // Mirror of the left jog, with arc centres on the opposite sides and positive
                // angles.
                Vector3 dir = nodes[i].position - nodes[i].forward * 0.05f - (pivot.position + pivot.forward * 0.05f);
                float angle = Vector3.Angle(pivot.forward, dir);
                
                for (int j = 0; j <= Mathf.Ceil(angle / 30); j++)
                {
                    Matrix4x4 s = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, angle / Mathf.Ceil(angle / 30) * j, 0), Vector3.one);

                    Vector3 p = s.MultiplyVector(new Vector3(-0.05f, 0, 0)) + new Vector3(0.05f, 0, 0);
                    Vector3 f = s.MultiplyVector(Vector3.forward);

                    Matrix4x4 r = Matrix4x4.TRS(pivot.position, pivot.rotation, Vector3.one);
                    p = r.MultiplyPoint3x4(p) + pivot.forward * 0.05f;
                    f = r.MultiplyVector(f);

                    new_pos.origin = p;
                    new_pos.direction = f;
                    curve.Add(new Ray(new_pos.origin, new_pos.direction));
                }

                for (int j = (int)Mathf.Ceil(angle / 30); j >= 0; j--)
                {
                    Matrix4x4 s = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, angle / Mathf.Ceil(angle / 30) * j, 0), Vector3.one);

                    Vector3 p = s.MultiplyVector(new Vector3(0.05f, 0, 0)) + new Vector3(-0.05f, 0, 0);
                    Vector3 f = s.MultiplyVector(Vector3.forward);

                    Matrix4x4 r = Matrix4x4.TRS(nodes[i].position, nodes[i].rotation, Vector3.one);
                    p = r.MultiplyPoint3x4(p) - nodes[i].forward * 0.05f;
                    f = r.MultiplyVector(f);

                    new_pos.origin = p;
                    new_pos.direction = f;
                    curve.Add(new Ray(new_pos.origin, new_pos.direction));
                }

                new_pos.origin = nodes[i].position;
                new_pos.direction = nodes[i].forward;
                curve.Add(new Ray(new_pos.origin, new_pos.direction));
            }
            else if (point.x < -0.01f && Mathf.Abs(point.x) > Mathf.Abs(point.z) + 0.01f && Mathf.Abs(point.z) > 1.01f)
            {
                // Long sideways branch: more across than ahead, and more than 1.01 ahead; the node
                // was turned left. The first arc turns off the pivot's axis onto dir, as in the
                // jog.
                Vector3 dir = nodes[i].position - nodes[i].forward * 0.05f - (pivot.position + pivot.forward * 0.05f);
                float angle = Vector3.Angle(pivot.forward, dir);
                
                for (int j = 0; j <= Mathf.Ceil(angle / 30); j++)
                {
                    Matrix4x4 s = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, angle / Mathf.Ceil(angle / 30) * -j, 0), Vector3.one);

                    Vector3 p = s.MultiplyVector(new Vector3(0.05f, 0, 0)) + new Vector3(-0.05f, 0, 0);
                    Vector3 f = s.MultiplyVector(Vector3.forward);

                    Matrix4x4 r = Matrix4x4.TRS(pivot.position, pivot.rotation, Vector3.one);
                    p = r.MultiplyPoint3x4(p) + pivot.forward * 0.05f;
                    f = r.MultiplyVector(f);

                    new_pos.origin = p;
                    new_pos.direction = f;
                    curve.Add(new Ray(new_pos.origin, new_pos.direction));
                }
                
                // angle2 is the remaining turn from dir onto the node's forward, which is
                // perpendicular to the pivot's, so the second arc gets its own step count.
                float angle2 = Vector3.Angle(nodes[i].forward, dir);

                // Walked down to zero so the final sample is 0.05 behind the node, facing along
                // its forward.
                for (int j = (int)Mathf.Ceil(angle2 / 30); j >= 0; j--)
                {
                    Matrix4x4 s = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, angle2 / Mathf.Ceil(angle2 / 30) * j, 0), Vector3.one);

                    Vector3 p = s.MultiplyVector(new Vector3(0.05f, 0, 0)) + new Vector3(-0.05f, 0, 0);
                    Vector3 f = s.MultiplyVector(Vector3.forward);

                    Matrix4x4 r = Matrix4x4.TRS(nodes[i].position, nodes[i].rotation, Vector3.one);
                    p = r.MultiplyPoint3x4(p) - nodes[i].forward * 0.05f;
                    f = r.MultiplyVector(f);

                    new_pos.origin = p;
                    new_pos.direction = f;
                    curve.Add(new Ray(new_pos.origin, new_pos.direction));
                }
 
                new_pos.origin = nodes[i].position;
                new_pos.direction = nodes[i].forward;
                curve.Add(new Ray(new_pos.origin, new_pos.direction));
            }
            else if (point.x > 0.01f && Mathf.Abs(point.x) > Mathf.Abs(point.z) + 0.01f && Mathf.Abs(point.z) > 1.01f)
            {
                // Mirror of the left long sideways run.
                Vector3 dir = nodes[i].position - nodes[i].forward * 0.05f - (pivot.position + pivot.forward * 0.05f);
                float angle = Vector3.Angle(pivot.forward, dir);
                
                for (int j = 0; j <= Mathf.Ceil(angle / 30); j++)
                {
                    Matrix4x4 s = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, angle / Mathf.Ceil(angle / 30) * j, 0), Vector3.one);

                    Vector3 p = s.MultiplyVector(new Vector3(-0.05f, 0, 0)) + new Vector3(0.05f, 0, 0);
                    Vector3 f = s.MultiplyVector(Vector3.forward);

                    Matrix4x4 r = Matrix4x4.TRS(pivot.position, pivot.rotation, Vector3.one);
                    p = r.MultiplyPoint3x4(p) + pivot.forward * 0.05f;
                    f = r.MultiplyVector(f);

                    new_pos.origin = p;
                    new_pos.direction = f;
                    curve.Add(new Ray(new_pos.origin, new_pos.direction));
                }
                
                float angle2 = Vector3.Angle(nodes[i].forward, dir);

                for (int j = (int)Mathf.Ceil(angle2 / 30); j >= 0; j--)
                {
                    Matrix4x4 s = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, angle2 / Mathf.Ceil(angle2 / 30) * -j, 0), Vector3.one);

                    Vector3 p = s.MultiplyVector(new Vector3(-0.05f, 0, 0)) + new Vector3(0.05f, 0, 0);
                    Vector3 f = s.MultiplyVector(Vector3.forward);

                    Matrix4x4 r = Matrix4x4.TRS(nodes[i].position, nodes[i].rotation, Vector3.one);
                    p = r.MultiplyPoint3x4(p) - nodes[i].forward * 0.05f;
                    f = r.MultiplyVector(f);

                    new_pos.origin = p;
                    new_pos.direction = f;
                    curve.Add(new Ray(new_pos.origin, new_pos.direction));
                }

                new_pos.origin = nodes[i].position;
                new_pos.direction = nodes[i].forward;
                curve.Add(new Ray(new_pos.origin, new_pos.direction));
            }
            else if (point.x < -0.01f && Mathf.Abs(point.x) > Mathf.Abs(point.z) + 0.01f)
            {
                // Short sideways branch: across dominates but the node is no more than 1.01 ahead.
                // A fixed quarter turn of radius 0.05 is sampled at 0, 30, 60 and 90 degrees right
                // at the pivot.
                for (int j = 0; j <= 3; j++)
                {
                    // Example at j = 3: (0.05, 0, 0) rotated by -90 degrees is (0, 0, 0.05), so p
                    // = (-0.05, 0, 0.05), or (-0.05, 0, 0.1) after the push, already facing
                    // negative x.
                    Matrix4x4 s = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 30 * -j, 0), Vector3.one);

                    Vector3 p = s.MultiplyVector(new Vector3(0.05f, 0, 0)) + new Vector3(-0.05f, 0, 0);
                    Vector3 f = s.MultiplyVector(Vector3.forward);

                    Matrix4x4 r = Matrix4x4.TRS(pivot.position, pivot.rotation, Vector3.one);
                    p = r.MultiplyPoint3x4(p) + pivot.forward * 0.05f;
                    f = r.MultiplyVector(f);

                    new_pos.origin = p;
                    new_pos.direction = f;
                    curve.Add(new Ray(new_pos.origin, new_pos.direction));
                }
                // From the turn's end the pipe runs straight across to a ray 0.05 before the node,
                // then to the node itself.
                new_pos.origin = nodes[i].position - nodes[i].forward * 0.05f;
                new_pos.direction = nodes[i].forward;
                curve.Add(new Ray(new_pos.origin, new_pos.direction));

                new_pos.origin = nodes[i].position;
                new_pos.direction = nodes[i].forward;
                curve.Add(new Ray(new_pos.origin, new_pos.direction));
            }
            else if (point.x > 0.01f && Mathf.Abs(point.x) > Mathf.Abs(point.z) + 0.01f)
            {
                // Mirror of the left short sideways run.
                for (int j = 0; j <= 3; j++)
                {
                    Matrix4x4 s = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 30 * j, 0), Vector3.one);

                    Vector3 p = s.MultiplyVector(new Vector3(-0.05f, 0, 0)) + new Vector3(0.05f, 0, 0);
                    Vector3 f = s.MultiplyVector(Vector3.forward);

                    Matrix4x4 r = Matrix4x4.TRS(pivot.position, pivot.rotation, Vector3.one);
                    p = r.MultiplyPoint3x4(p) + pivot.forward * 0.05f;
                    f = r.MultiplyVector(f);

                    new_pos.origin = p;
                    new_pos.direction = f;
                    curve.Add(new Ray(new_pos.origin, new_pos.direction));
                }
                new_pos.origin = nodes[i].position - nodes[i].forward * 0.05f;
                new_pos.direction = nodes[i].forward;
                curve.Add(new Ray(new_pos.origin, new_pos.direction));

                new_pos.origin = nodes[i].position;
                new_pos.direction = nodes[i].forward;
                curve.Add(new Ray(new_pos.origin, new_pos.direction));
            }
            else
            {
                // Reached when the node lies straight ahead, with |x| at most 0.01 and z at least
                // 0.01; the tube between rings spans the gap.
                new_pos.origin = nodes[i].position;
                new_pos.direction = nodes[i].forward;
                curve.Add(new Ray(new_pos.origin, new_pos.direction));
            }
            
            pivot = nodes[i];
        }
        
        // ничего не строим если кол-во отрезков <= 1
        if (curve.Count <= 1)
        {
            // Only the pipe-origin ray exists, which happens with a single node; no mesh is built
            // and the current one stays.
            return;
        }
        
        // смоделированные узлы замена на концовку
        Transform res = Instantiate(end_part, nodes[0].position, nodes[0].rotation) as Transform;
        res.parent = nodes[0].parent;
        Destroy(nodes[0].gameObject);
        nodes[0] = res;
        
        // Ring vertices sit radius * 0.5 = 0.02 from the centre.
        float radius = 0.04f;
        int steps = 6; // кол-во вершин модели одного диска
        // Vertices are stored ring by ring: vertex k of ray i is at index i * steps + k.
        Vector3[] vertices = new Vector3[curve.Count * steps];
        Vector3[] normals = new Vector3[curve.Count * steps];

        points.Clear();
        int count = 0;
        for (int i = 0; i < curve.Count; i++)
        {
            float angle = 0;

            for (int k = 0; k < steps; k++)
            {
                // Vertices are 360 / 6 = 60 degrees apart in the local XY plane, starting on +x.
                Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 0, angle), Vector3.one);
                Vector3 p = m.MultiplyVector(new Vector3(radius * 0.5f, 0, 0));
                // LookRotation maps local +z onto the ray direction, so the ring lies across the
                // centerline at the ray's origin.
                Matrix4x4 m2 = Matrix4x4.TRS(curve[i].origin, Quaternion.LookRotation(curve[i].direction), Vector3.one);
                Vector3 pp = m2.MultiplyPoint3x4(p);
                // Normals point outward from the ring centre and are taken from world positions.
                normals[count] = (pp - curve[i].origin).normalized;
                // Vertices are kept in this object's local space because the MeshFilter renders
                // them through its transform.
                Vector3 pp2 = transform.InverseTransformPoint(pp);
                vertices[count] = pp2;

                points.Add(p);
                angle += 360.0f / steps;
                count++;
            }
        }

        // Every vertex gets the same UV, (0, 1).
        Vector2[] uvs = new Vector2[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            uvs[i] = new Vector2(0, 1);
        }

        List<int> ind = new List<int>();

        // Indices treat all rings as one sequence, so the quad at a ring's last vertex reaches one
        // place into the next ring; this opening triangle and the closing one fill the two gaps
        // that leaves.
        ind.Add(0);
        ind.Add(steps);
        ind.Add(steps - 1);

        // Each i adds triangles (i, i+1, i+steps) and (i+steps+1, i+steps, i+1). With two rays: 12
        // vertices, i runs 0 to 4, so 5 quads plus the two extra triangles give 12 triangles, the
        // six sides of one segment.
        for (int i = 0; i < vertices.Length - (steps + 1); i++)
        {
            ind.Add(i);
            ind.Add(i + 1);
            ind.Add(i + steps);
            ind.Add(i + steps + 1);
            ind.Add(i + steps);
            ind.Add(i + 1);
        }
        
        // Closing triangle from the last vertex back to the start of the final ring.
        ind.Add(vertices.Length - 1);
        ind.Add(vertices.Length - 1 - steps);
        ind.Add(vertices.Length - 1 - steps + 1);

        int[] triangles = new int[ind.Count];

        for (int i = 0; i < ind.Count; i++)
        {
            triangles[i] = ind[i];
        }

        Mesh newmesh = new Mesh();
        // GetComponent returns null when the object has no MeshFilter, and a new Mesh is made on
        // each rebuild.
        GetComponent<MeshFilter>().mesh = newmesh;

        // Vertices go in before triangles because Unity rejects triangle indices beyond the
        // current vertex count; uv and normals match that count.
        newmesh.vertices = vertices;
        newmesh.uv = uvs;
        newmesh.triangles = triangles;
        newmesh.normals = normals;

        curve.Clear();
        ind.Clear();
    }
}

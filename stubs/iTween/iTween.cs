// Stand-in for iTween (stubs/iTween): iTween.Hash and iTween.MoveTo along a "path" of world
// positions (a smooth curve from the object's position through the points), over "time" seconds
// with "easeType", then the "oncomplete" message with "oncompleteparams" is sent to
// "oncompletetarget" (default: the moved object). Keys are case-insensitive, as in iTween. A hidden
// DontDestroyOnLoad object moves everything each frame by Time.deltaTime; a move starts on the
// frame after MoveTo, pauses while its object is inactive and stops if the object is destroyed.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class iTween
{
    public enum EaseType { easeOutQuad, easeOutExpo, easeOutSine }

    sealed class Move
    {
        public GameObject target, completeTarget;
        public Vector3[] path, points;
        public float time, elapsed;
        public EaseType ease;
        public string complete;
        public object completeParams;
        public int createdFrame;
    }

    static readonly List<Move> moves = new List<Move>();
    static Runner runner;

    static iTween() { StandIn.onReset += () => { moves.Clear(); runner = null; }; }

    /// <summary>Key, value, key, value... into a Hashtable.</summary>
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        if (args.Length % 2 != 0) Debug.LogError("[iTween] Hash requires an even number of arguments!");
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        var a = new Hashtable(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry e in args) a[e.Key.ToString()] = e.Value;
        var path = a["path"] as Vector3[];
        if (target == null || path == null || path.Length == 0)
        {
            Debug.LogError("[iTween] MoveTo needs a live GameObject and a \"path\" of Vector3[]");
            return;
        }
        var move = new Move
        {
            target = target,
            path = (Vector3[])path.Clone(),
            time = a.ContainsKey("time") ? Convert.ToSingle(a["time"]) : 1f,
            ease = easeOf(a["easetype"]),
            completeTarget = a.ContainsKey("oncompletetarget") ? a["oncompletetarget"] as GameObject : target,
            complete = a["oncomplete"] as string,
            completeParams = a["oncompleteparams"],
            createdFrame = Time.frameCount,
        };
        if (runner == null)
        {
            var go = new GameObject("[iTween]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Runner>();
        }
        moves.Add(move);
    }

    /// <summary>Moves not yet finished (a test can wait until it is 0).</summary>
    public static int Count() { return moves.Count; }

    static EaseType easeOf(object value)
    {
        if (value is EaseType e) return e;
        EaseType parsed;
        if (value is string s && Enum.TryParse(s, true, out parsed)) return parsed;
        if (value != null) Debug.LogWarning("[iTween] unknown easeType " + value + ", using easeOutExpo");
        return EaseType.easeOutExpo;
    }

    static float eased(EaseType ease, float t)
    {
        switch (ease)
        {
            case EaseType.easeOutQuad: return -t * (t - 2);
            case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2);
            default: return t == 1 ? 1 : 1 - Mathf.Pow(2, -10 * t);
        }
    }

    // Catmull-Rom curve through the points, each section an equal share of u (0..1).
    static Vector3 pointOnPath(Vector3[] p, float u)
    {
        int sections = p.Length - 1;
        if (sections < 1) return p[0];
        int i = Mathf.Clamp(Mathf.FloorToInt(u * sections), 0, sections - 1);
        float t = u * sections - i;
        Vector3 a = i == 0 ? p[0] * 2 - p[1] : p[i - 1];
        Vector3 b = p[i], c = p[i + 1];
        Vector3 d = i + 2 < p.Length ? p[i + 2] : p[i + 1] * 2 - p[i];
        return 0.5f * ((-a + 3 * b - 3 * c + d) * (t * t * t) + (2 * a - 5 * b + 4 * c - d) * (t * t) + (c - a) * t + 2 * b);
    }

    static void step(Move m)
    {
        if (m.createdFrame == Time.frameCount || !m.target.activeInHierarchy) return;
        Transform tr = m.target.transform;
        if (m.points == null)
        {
            m.points = new Vector3[m.path.Length + 1];
            m.points[0] = tr.position;
            m.path.CopyTo(m.points, 1);
        }
        m.elapsed += Time.deltaTime;
        if (m.elapsed < m.time - 1e-4f)
        {
            tr.position = pointOnPath(m.points, eased(m.ease, m.elapsed / m.time));
            return;
        }
        tr.position = m.path[m.path.Length - 1];
        moves.Remove(m);
        if (!string.IsNullOrEmpty(m.complete) && m.completeTarget != null)
            m.completeTarget.SendMessage(m.complete, m.completeParams, SendMessageOptions.DontRequireReceiver);
    }

    sealed class Runner : MonoBehaviour
    {
        void Update()
        {
            if (this != runner) return;
            foreach (Move m in moves.ToArray())
            {
                if (!moves.Contains(m)) continue;
                if (m.target == null) { moves.Remove(m); continue; }
                try { step(m); }
                catch (Exception e) { StandIn.logException(e); moves.Remove(m); }
            }
        }
    }
}

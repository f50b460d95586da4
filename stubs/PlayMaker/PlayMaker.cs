// Stand-in for PlayMaker: PlayMakerFSM runs a state graph built in code (states with actions, transitions on events), and its variables.
using System;
using System.Collections;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    /// <summary>
    /// A state sends FINISHED only when finishAfter is zero or more, that many seconds after it is
    /// entered; in PlayMaker a state finishes when its actions have finished.
    /// </summary>
    [Serializable] public class State { public string name; public List<Action<PlayMakerFSM>> actions = new List<Action<PlayMakerFSM>>(); public float finishAfter = -1f; }
    [Serializable] public class Transition { public string from, eventName, to; }

    public string FsmName = "FSM";
    // The graph; the first state is the start state. A transition from "*" is global (from any state).
    public List<State> states = new List<State>();
    public List<Transition> transitions = new List<Transition>();
    public FsmVariables FsmVariables = new FsmVariables();
    public string ActiveStateName { get; private set; } = "";

    bool begun;
    int entries;
    static int depth;

    public PlayMakerFSM AddState(string name, Action<PlayMakerFSM> onEnter = null, float finishAfter = -1f)
    {
        var s = new State { name = name, finishAfter = finishAfter };
        if (onEnter != null) s.actions.Add(onEnter);
        states.Add(s);
        return this;
    }

    public PlayMakerFSM AddTransition(string from, string eventName, string to)
    {
        transitions.Add(new Transition { from = from, eventName = eventName, to = to });
        return this;
    }

    public void Preprocess() { if (!gameObject.isAsset) Engine.Trace("[fsm] " + name + "/" + FsmName + ": preprocess"); }

    void Start() { begun = true; Restart(); }
    void OnEnable() { if (begun) Restart(); }
    void OnDisable() { ActiveStateName = ""; entries++; }

    void Restart()
    {
        if (states.Count == 0) return;
        Engine.Trace("[fsm] " + name + "/" + FsmName + ": start -> " + states[0].name);
        Enter(states[0]);
    }

    void Enter(State s)
    {
        ActiveStateName = s.name;
        int n = ++entries;
        foreach (Action<PlayMakerFSM> a in s.actions.ToArray())
        {
            if (entries != n) return;
            try { a(this); } catch (Exception e) { Engine.LogException(e); }
        }
        if (s.finishAfter >= 0f && entries == n && isActiveAndEnabled) StartCoroutine(Finish(s.finishAfter, n));
    }

    IEnumerator Finish(float seconds, int n)
    {
        yield return new WaitForSeconds(seconds);
        if (entries == n) SendEvent("FINISHED");
    }

    public void SendEvent(string eventName) { Send(eventName, false); }

    // Quiet sends (system events, broadcasts) log only when a transition fires.
    void Send(string eventName, bool quiet)
    {
        Transition t = begun && isActiveAndEnabled ? transitions.Find(x => x.eventName == eventName && x.from == ActiveStateName) ?? transitions.Find(x => x.eventName == eventName && x.from == "*") : null;
        if (quiet && t == null) return;
        Engine.Trace("[fsm] " + name + "/" + FsmName + ": " + eventName + (t != null ? " -> " + t.to : ""));
        if (t == null) return;
        if (depth >= 100) { Debug.LogError("PlayMaker: endless event loop at " + name + "/" + FsmName + ": " + eventName); return; }
        depth++;
        try { Enter(states.Find(x => x.name == t.to) ?? new State { name = t.to }); }
        finally { depth--; }
    }

    public static void BroadcastEvent(string eventName)
    {
        Engine.Trace("[fsm] broadcast " + eventName);
        foreach (PlayMakerFSM fsm in FindObjectsOfType<PlayMakerFSM>()) fsm.Send(eventName, true);
    }

    public static PlayMakerFSM FindFsmOnGameObject(GameObject go, string fsmName)
    {
        foreach (PlayMakerFSM fsm in go.GetComponents<PlayMakerFSM>()) if (fsm.FsmName == fsmName) return fsm;
        return null;
    }

    void OnMouseEnter() { Send("MOUSE ENTER", true); }
    void OnMouseExit() { Send("MOUSE EXIT", true); }
    void OnMouseDown() { Send("MOUSE DOWN", true); }
    void OnMouseUp() { Send("MOUSE UP", true); }
    void OnMouseUpAsButton() { Send("MOUSE UP AS BUTTON", true); }
    void OnTriggerEnter2D(Collider2D other) { Send("TRIGGER ENTER 2D", true); }
    void OnTriggerExit2D(Collider2D other) { Send("TRIGGER EXIT 2D", true); }
}

namespace HutongGames.PlayMaker
{
    [Serializable] public class NamedVariable { public string Name; }
    [Serializable] public class FsmFloat : NamedVariable { public float Value; }
    [Serializable] public class FsmString : NamedVariable { public string Value = ""; }
    [Serializable] public class FsmVar { }

    // A variable the graph did not declare is created on first use.
    [Serializable]
    public class FsmVariables
    {
        public List<FsmFloat> floatVariables = new List<FsmFloat>();
        public List<FsmString> stringVariables = new List<FsmString>();

        public FsmFloat GetFsmFloat(string name) { return Get(floatVariables, name); }
        public FsmString GetFsmString(string name) { return Get(stringVariables, name); }

        static T Get<T>(List<T> list, string name) where T : NamedVariable, new()
        {
            T v = list.Find(x => x.Name == name);
            if (v == null) list.Add(v = new T { Name = name });
            return v;
        }
    }
}

// BlockManager imports this namespace; nothing in it is used.
namespace HutongGames.PlayMaker.Actions { public static class ActionsNamespace { } }

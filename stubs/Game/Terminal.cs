// Stand-in for the game's Terminal and TerminalNode. LoadNewNodeIfAffordable takes the node's cost off the credits
// when affordable; ParsePlayerSentence has no node of the game's here. Submit (stand-in only) is a player typing a
// line and pressing enter.
using System.Runtime.CompilerServices;
using TMPro;
using Unity.Netcode;
using UnityEngine;

public class Terminal : NetworkBehaviour
{
    public TMP_InputField screenText;
    public int textAdded;
    public int groupCredits;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadNewNodeIfAffordable(TerminalNode node)
    {
        if (node.itemCost <= groupCredits) groupCredits -= node.itemCost;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public TerminalNode ParsePlayerSentence() => null;

    // Stand-in only: the typed line goes on the screen, the terminal parses it, and a node that comes back is shown
    // (replacing the screen when it clears it). Returns the node's text, or null when none came back.
    public string Submit(string typed)
    {
        screenText.text += typed;
        textAdded = typed.Length;
        var node = ParsePlayerSentence();
        if (node == null) return null;
        screenText.text = node.clearPreviousText ? node.displayText : screenText.text + node.displayText;
        return node.displayText;
    }
}

public class TerminalNode : ScriptableObject
{
    public string displayText;
    public bool clearPreviousText;
    public int maxCharactersToType;
    public int itemCost;
}

/*
 * Declares a singleton script component that defines no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

using Notation = SongParser.Notation;

public class SongDrawer : SingletonScript<SongDrawer> {
   
}

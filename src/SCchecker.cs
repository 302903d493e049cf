/*
 * Points a public field at the shared CharacterStats.searhableCharacters list from Start onward,
 * sharing that list rather than copying it.
 */
using UnityEngine;
using System.Collections.Generic;

public class SCchecker : MonoBehaviour {
	public List<SearchableCharacter> searhcbleCharacrers;
	
	void Start () {
		searhcbleCharacrers = CharacterStats.searhableCharacters;
	}

	void Update () {}
}

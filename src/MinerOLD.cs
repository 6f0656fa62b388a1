/*
 * Declares a Support subclass that adds no members of its own.
 */
using UnityEngine;

public class MinerOLD : Support 
{
}

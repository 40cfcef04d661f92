/*
 * Declares a concrete statue that adds nothing to the Statue base.
 */
using UnityEngine;

public class StatueOfMoney : Statue
{

}

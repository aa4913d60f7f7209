/*
 * Plain data record for an item: identity, market flag, price, icon index and extra custom values.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public struct JSONItem
{
	public string id;
	public string name;
	public string description;
	public bool market;
	public string currency;
	public double price;
	public int icon;
	public Hashtable custom;
}

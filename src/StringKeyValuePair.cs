/*
 * Serializable pair of string key and value; the empty constructor leaves both null.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class StringKeyValuePair
{
    public StringKeyValuePair()
    {

    }

    public StringKeyValuePair(string key, string value)
    {
        this.Key = key;

        this.Value = value;
    }

    public string Key { get; set; }

    public string Value { get; set; }
}

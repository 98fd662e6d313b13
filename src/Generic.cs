/*
 * Gives every data row reflection-based access to its public fields by name. It covers reading and
 * writing values, applying a textual change with a chosen method, cloning, copying chosen fields,
 * and turning empty strings into null. _id is read the same way, which is how GameDB matches patch
 * rows.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable()]
public class DefGeneric
{
    /// <summary>
    /// A missing field, or a value that cannot be cast to T, is caught, logged and returned as
    /// default(T), for example 0 for int.
    /// </summary>
    public T GetValue<T>(string code)
    {
        try
        {
            return (T)GetType().GetField(code).GetValue(this);
        }
        catch (Exception)
        {
            Debug.LogError("failed getting " + code + " from " + this);
            return default(T);
        }
    }
    public int _id
    {
        get
        {
            return GetValue<int>("id");
        }
    }
    /// <summary>
    /// Unlike GetValue, an unknown field name or a value of the wrong type throws here.
    /// </summary>
    public void SetValue(string code, object value)
    {
        GetType().GetField(code).SetValue(this, value);
    }
    public void ChangeValue(string field_name, GenericDataChangeMethod method, string svalue)
    {
        object field = GetType().GetField(field_name).GetValue(this);

        float fvalue = svalue.ToFloat();
        int.TryParse(svalue, out int ivalue);

        object result;

        if (field is int)
        {
            int oldValue = GetValue<int>(field_name);
            // ADD moves away from zero: old -3 with svalue 2 gives -3 + 2 * -1 = -5, and an old
            // value of 0 has sign 0, so ADD leaves it at 0. SET and MULTI go through JSround; for
            // example, 10 MULTI 1.5 gives 15.
            int sign = Math.Sign(oldValue);
            int newValue = oldValue;

            if (method == GenericDataChangeMethod.SET)
            {
                newValue = fvalue.JSround();
            }
            if (method == GenericDataChangeMethod.ADD)
            {
                newValue = (oldValue + (fvalue * sign)).JSround();
            }
            if (method == GenericDataChangeMethod.MULTI)
            {
                newValue = (oldValue * fvalue).JSround();
            }

            this.SetValue(field_name, newValue);
            return;
        }
        else if (field is float)
        {
            float oldValue = GetValue<float>(field_name);
            int sign = Math.Sign(oldValue);
            float newValue = oldValue;

            if (method == GenericDataChangeMethod.SET)
            {
                newValue = fvalue;
            }
            if (method == GenericDataChangeMethod.ADD)
            {
                newValue = oldValue + (fvalue * sign);
            }
            if (method == GenericDataChangeMethod.MULTI)
            {
                newValue = oldValue * fvalue;
            }

            this.SetValue(field_name, newValue);
            return;
        }
        else if (field is bool)
        {
            bool oldValue = GetValue<bool>(field_name);
            bool newValue = oldValue;
            // TOGGLE does not flip the flag. It sets true only when svalue parses as the int 1 and
            // false otherwise; other methods write the old value back.
            if (method == GenericDataChangeMethod.TOGGLE)
            {
                newValue = ivalue == 1;
            }
            this.SetValue(field_name, newValue);
            return;
        }
        // Other field types accept only SET, and only for strings and the two enum types. Any
        // other case writes the old value back unchanged.
        result = GetValue<object>(field_name);
        if (method == GenericDataChangeMethod.SET)
        {
            bool hadChange = false;
            // The FieldType test catches string fields currently holding null, where the is string
            // test is false.
            if (field is string || GetType().GetField(field_name).FieldType == typeof(string))
            {
                result = svalue;
                hadChange = true;
            }
            if (field is RarityQuality)
            {
                result = Enum.Parse(typeof(RarityQuality), svalue);
                hadChange = true;
            }
            if (field is SummonQuality)
            {
                result = Enum.Parse(typeof(SummonQuality), svalue);
                hadChange = true;
            }
            if (!hadChange)
            {
                Debug.LogError("FAILED TO SET GENERIC DATA");
                Debug.LogError($"field={field}, svalue={svalue}");
            }
        }
        this.SetValue(field_name, result);
    }
    /// <summary>
    /// Copies each public field of T from this into a new T. Non-public caches are not copied, and
    /// reference-typed fields such as lists end up shared by both objects.
    /// </summary>
    public T Clone<T>() where T : DefGeneric, new()
    {
        T other = new T();
        foreach (FieldInfo fi in other.GetType().GetFields())
        {
            var value = fi.GetValue(this);
            other.SetValue(fi.Name, value);
        }
        return other;
    }
    /// <summary>
    /// Copies only the named fields. A missing name reads as null through GetValue's catch, and
    /// SetValue then throws on it.
    /// </summary>
    public void CopyFrom(List<string> codes, DefGeneric other)
    {
        foreach (string c in codes)
        {
            object value = other.GetValue<object>(c);
            SetValue(c, value);
        }
    }
    /// <summary>
    /// Sets every public string field holding an empty string to null; non-empty and null strings
    /// stay as they are.
    /// </summary>
    public void NullStrings()
    {
        foreach (FieldInfo fi in this.GetType().GetFields())
        {
            if (fi.FieldType == typeof(string))
            {
                if (GetValue<string>(fi.Name) == "")
                {
                    SetValue(fi.Name, null);
                }
            }
        }
    }
}

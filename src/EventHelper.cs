/*
 * Maps an Event value to an integer by reading the Description attribute on the enum member with
 * the same name and parsing its text.
 */
using System;
using System.ComponentModel;
using System.Reflection;

public class EventHelper
{

    public static int GetEventCode(Event myEvent)
    {
        Type type = typeof(Event);
        MemberInfo[] memInfo = type.GetMember(myEvent.ToString());
        object[] descriptionAttr = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
        string desciptionString = ((DescriptionAttribute)descriptionAttr[0]).Description;
        // Throws if the member lacks a Description attribute or its text is not an integer.
        return int.Parse(desciptionString);
    }
}

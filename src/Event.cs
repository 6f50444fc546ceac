/*
 * Defines event marker codes for three protocols and the phone-dial stimulus, each member with an
 * integer value and a Description string. For every protocol member the Description text equals
 * its value, and the values are grouped in tens per protocol (0–7, 10–17, 20–27).
 */
using System.ComponentModel;
using UnityEngine;

public enum Event
{
    [Description("0")]
    PROTOCOL_1_ONSET = 0,
    [Description("1")]
    PROTOCOL_1_PATTERN_1 = 1,
    [Description("2")]
    PROTOCOL_1_PATTERN_2 = 2,
    [Description("5")]
    PROTOCOL_1_PERIPHERAL_ONSET = 5,
    [Description("6")]
    PROTOCOL_1_PERIPHERAL_ONSET_OFF = 6,
    [Description("7")]
    PROTOCOL_1_PERIPHERAL_SUBJECT_RESPONSE = 7,
    [Description("10")]
    PROTOCOL_2_ONSET = 10,
    [Description("11")]
    PROTOCOL_2_PATTERN_1 = 11,
    [Description("12")]
    PROTOCOL_2_PATTERN_2 = 12,
    [Description("13")]
    PROTOCOL_2_FLASH_1 = 13,
    [Description("14")]
    PROTOCOL_2_FLASH_2 = 14,
    [Description("15")]
    PROTOCOL_2_PERIPHERAL_ONSET = 15,
    [Description("16")]
    PROTOCOL_2_PERIPHERAL_ONSET_OFF = 16,
    [Description("17")]
    PROTOCOL_2_PERIPHERAL_SUBJECT_RESPONSE = 17,
    [Description("20")]
    PROTOCOL_3_ONSET = 20,
    [Description("21")]
    PROTOCOL_3_PATTERN_1 = 21,
    [Description("22")]
    PROTOCOL_3_PATTERN_2 = 22,
    [Description("24")]
    PROTOCOL_3_FLASH_2 = 24,
    [Description("25")]
    PROTOCOL_3_PERIPHERAL_ONSET = 25,
    [Description("26")]
    PROTOCOL_3_PERIPHERAL_ONSET_OFF = 26,
    [Description("27")]
    PROTOCOL_3_PERIPHERAL_SUBJECT_RESPONSE = 27,
    [Description("0")]
    VS_PHONEDIAL_REST = 300,
    [Description("1")]
    VS_PHONEDIAL_ONSET = 301
}

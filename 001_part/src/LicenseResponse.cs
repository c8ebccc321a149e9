/*
 * Serializable record pairing a license status string with a day count.
 */
using System;

[Serializable]
public class LicenseResponse
{
    public string status;
    public int days;
}

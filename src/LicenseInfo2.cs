/*
 * Holds a license key, a user quantity and a hash key as a ComponentModel License, all set once in
 * the constructor and exposed read-only.
 */
using System.ComponentModel;

internal class LicenseInfo2 : System.ComponentModel.License
{
    private string _licenseKey;
    private int _quantity;
    private string _licenseHashKey;

    public LicenseInfo2(string licenseKey, int quantity, string licenseHashKey)
    {
        _licenseKey = licenseKey;
        _quantity = quantity;
        _licenseHashKey = licenseHashKey;
    }

    public override string LicenseKey
    {
        get { return _licenseKey; }
    }

    /// <summary>
    /// Returns the hash key passed as the third constructor argument.
    /// </summary>
    public string LicenseName
    {
        get { return _licenseHashKey; }
    }

    public int Quantity
    {
        get { return _quantity; }
    }

    public override void Dispose()
    {
    }
}

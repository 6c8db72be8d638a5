// Stand-in for the obfuscator's hidden string tables that the robot's pattern parser calls. It
// decodes nothing: each entry comes back as its own number, as text.
public static class DDLLBBJCCMKBOEGBFOEBDMFNKJICFHCINNH
{
    public static string IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(int n) => n.ToString();
}

public static class khDHJbBMKaiFixXJ
{
    public static string IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(int n) => n.ToString();
}

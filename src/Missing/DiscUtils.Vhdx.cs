namespace DiscUtils.Vhdx
{
}

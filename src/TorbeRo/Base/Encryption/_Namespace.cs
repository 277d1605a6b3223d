namespace TorbeRo.Base.Encryption
{
}

namespace TorbeRo.CommonPC.MBS
{
}

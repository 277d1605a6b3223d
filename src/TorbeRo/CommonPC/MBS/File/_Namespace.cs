namespace TorbeRo.CommonPC.MBS.File
{
}

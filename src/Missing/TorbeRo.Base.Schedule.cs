namespace TorbeRo.Base.Schedule
{
}

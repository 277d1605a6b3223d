namespace TorbeRo.Base.HttpUtil
{
}

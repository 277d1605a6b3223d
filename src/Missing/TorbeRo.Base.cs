namespace TorbeRo.Base
{
}

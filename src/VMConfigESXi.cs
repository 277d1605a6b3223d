public class VMConfigESXi
{
}

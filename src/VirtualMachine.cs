public class VirtualMachine
{
}

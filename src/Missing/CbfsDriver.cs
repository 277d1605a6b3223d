namespace CbfsDriver
{
}

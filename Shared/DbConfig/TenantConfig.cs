namespace Shared.DbConfig
{
}

namespace Shell32
{
} // namespace Shell32

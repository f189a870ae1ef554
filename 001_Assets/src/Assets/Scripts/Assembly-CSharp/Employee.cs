public abstract class Employee : Person
{
}

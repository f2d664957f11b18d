/*
 * Active or Inactive, numbered from 1, so zero matches neither member.
 */
namespace MeldaLix.Domain.Enums;

public enum EntityStatus
{
    Active = 1,
    Inactive = 2
}

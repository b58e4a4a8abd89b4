/*
 * Threshold levels take implicit values Low 0, Medium 1, High 2 and None 3.
 */
namespace ScaResolver;

public enum SeverityThreshold
{
    Low,
    Medium,
    High,
    None
}

/*
 * Result of a contact-support submission, carrying the Ardalis status and the stored id.
 */
using MeldaLix.Application.Support.Common;

namespace MeldaLix.Application.Support.Commands.SubmitContactSupport;

public class SubmitContactSupportResult : SupportSubmissionResult;
